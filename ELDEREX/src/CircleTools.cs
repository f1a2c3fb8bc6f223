/*
 * Builds planar circle geometry with RhinoCommon: tangent lines between circles, belts and convex
 * envelopes wrapped around sets of circles, Apollonian-style packings that fill regions with ever
 * smaller tangent circles, recursive self-similar patterns, rows of touching circles along a
 * curve, and signed distances from mesh vertices to spheres. The 3D entry points project their
 * circles with ProjectCirclesOnXYplane, run an XY routine, and map each resulting curve back with
 * the inverse plane transform. The XY routines pick one of four tangent helpers for each
 * neighbouring pair, mostly from the sign of each circle's normal Z, then close the corners with
 * arcs tangent to the incoming line and join the pieces. The packing entry points seed a first set
 * of regions and hand them to ApollonianDivide, which stores each generation of circles and
 * leftover regions on its own DataTree path. Every member is static and no state is kept between
 * calls.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Xml.Linq;

namespace ELDEREX
{
    /// <summary>
    /// Every method takes all it needs as arguments and returns new geometry. The tangent helpers
    /// rotate vectors about world Z, so any method that calls them expects circles whose centres
    /// lie in the XY plane.
    /// </summary>
    public static class CircleTools
    {
        /// <summary>
        /// Returns, for each mesh vertex, the smallest signed distance to the surface of any sphere
        /// given as a circle (centre and radius), capped at maxRadius: negative inside a sphere,
        /// positive outside. Spheres are indexed in an RTree, so each vertex only tests spheres
        /// whose boxes come within maxRadius of it; a vertex with no sphere in range keeps
        /// maxRadius.
        /// </summary>
        public static double[] ComputeMeshVertexSphereSignedDistances(Mesh mesh, List<Circle> spheres, double maxRadius)
        {
            // A null mesh or a null or empty sphere list gives an empty array rather than one
            // value per vertex, so callers cannot assume the length equals the vertex count.
            if (mesh == null || spheres == null || spheres.Count == 0)
                return new double[0];

            int vertexCount = mesh.Vertices.Count;
            double[] distances = new double[vertexCount];

            // RTree of circle boundingboxes (3d)
            RTree tree = new RTree();
            for (int si = 0; si < spheres.Count; si++)
            {
                Point3d spherecenter = spheres[si].Center;
                double sr = spheres[si].Radius;
                // The box is the cube of half-size r around the centre, so the circle's plane is
                // ignored and the circle is treated as a full sphere.
                BoundingBox box = new BoundingBox(spherecenter.X - sr, spherecenter.Y - sr, spherecenter.Z - sr,
                                                    spherecenter.X + sr, spherecenter.Y + sr, spherecenter.Z + sr);
                tree.Insert(box, si);
            }

            // each point rtree search with callback
            Parallel.For(0, vertexCount, i =>
            {
                // Each iteration writes only its own index of distances and only reads the tree
                // and the sphere list, so no locking is done around the result array.
                Point3d vertex = mesh.Vertices[i];
                // Starting at maxRadius caps the result: a sphere whose surface is farther away
                // than maxRadius can never lower it. Example: maxRadius 4 and nearest surface 6
                // away gives 4.
                double minSignedDistance = maxRadius;

                Sphere vertexSphere = new Sphere(vertex, maxRadius);

                // The search visits every box that intersects the ball of radius maxRadius around
                // the vertex, and the callback runs during this call, so the captured minimum
                // belongs to this vertex alone.
                tree.Search(vertexSphere, (sender, args) =>
                {
                    int si = args.Id;
                    Circle sphere = spheres[si];
                    // Signed distance to the sphere surface: a centre 5 away with radius 3 gives
                    // 2; a centre 1 away with radius 3 gives -2, meaning the vertex is inside. A
                    // negative value beats any positive one.
                    double d = vertex.DistanceTo(sphere.Center) - sphere.Radius;
                    if (d < minSignedDistance)
                        minSignedDistance = d;
                });

                distances[i] = minSignedDistance;
            });

            return distances;
        }


        //Circle Intersection test
        public static bool IsCircleIntersecting(List<Circle> arg_lst_circles2D, Circle circleTest, double tolerance)
        {
            // Reports whether circleTest overlaps any circle of the list by more than tolerance.
            // An empty list returns false, and the scan stops at the first hit.
            bool result = false;


            foreach (Circle circle in arg_lst_circles2D)
            {
                // Gap between the two rims, enlarged by tolerance. Radii 2 and 3 with centres 4.9
                // apart and tolerance 0.01 give 4.9 - 4.99 = -0.09, an intersection. Centres
                // exactly 5 apart, so the circles touch, give +0.01: tangent circles do not count
                // as intersecting.
                double intersectValue = circle.Center.DistanceTo(circleTest.Center)
                                        - (circle.Radius + circleTest.Radius - tolerance);
                if (intersectValue < 0)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        //Tools for WindArroundPin function

        /// <param name="option"> Orientation one false is CCW, true is CW</param>
        public static Line GetLineBetween2CirclesIn3D(Circle circle1_3D, Circle circle2_3D, bool option, double tolerance)
        {
            // Works in a local frame where both centres lie on one axis. The frame's origin is
            // circle1's centre, its X direction is the cross product of the centre-to-centre
            // vector with circle1's normal, and its Y direction is the centre-to-centre vector.
            // The circles are carried into WorldXY, where an XY tangent is chosen from their
            // normal signs and option. The line is then carried back and its ends are placed on
            // the real 3D circles.
            Line result = Line.Unset;


            // Check that centers of circles are not on the same line (to allaw drawing a plane)
            if (circle1_3D.Center.DistanceTo(circle2_3D.Center) > tolerance)
            {
                Vector3d xAxisPlane2 = circle2_3D.Center - circle1_3D.Center;
                Vector3d yAxisPlane2 = Vector3d.CrossProduct(xAxisPlane2, circle1_3D.Normal);
                Plane plane2 = new Plane(circle1_3D.Center, yAxisPlane2, xAxisPlane2);
                // trans and antitrans are the two directions of the same frame change; both are
                // built once and reused for the two circles and the result line.
                Transform trans = Transform.PlaneToPlane(plane2, Plane.WorldXY);
                Transform antitrans = Transform.PlaneToPlane(Plane.WorldXY, plane2);

                // Only the planes are mapped; the new circles keep the original radii. Their plane
                // Z axes now show on which side of the frame each circle's normal points, which
                // drives the branch below. The tangent helpers themselves use only centres and
                // radii.
                Plane circle1_3DPlane = circle1_3D.Plane;
                circle1_3DPlane.Transform(trans);
                Plane circle2_3DPlane = circle2_3D.Plane;
                circle2_3DPlane.Transform(trans);

                Circle circle1 = new Circle(circle1_3DPlane, circle1_3D.Radius);
                Circle circle2 = new Circle(circle2_3DPlane, circle2_3D.Radius);

                Line resultInXY = Line.Unset;

                // When option is true this is the same normal-sign table as GetOriented1, and when
                // it is false the same as GetOriented2. Matching signs give an exterior tangent,
                // opposite signs an interior (crossing) one, and flipping circle1's sign swaps
                // First and Second.
                if (circle1.Plane.ZAxis.Z > 0)
                {
                    if (circle2.Plane.ZAxis.Z > 0)
                    {
                        if (option)
                        {
                            resultInXY = GetExteriorFirstLine(circle1, circle2);
                        }
                        else
                        {
                            resultInXY = GetExteriorSecondLine(circle1, circle2);
                        }
                    }
                    else
                    {
                        if (option)
                        {
                            resultInXY = GetInteriorFirstLine(circle1, circle2);
                        }
                        else
                        {
                            resultInXY = GetInteriorSecondLine(circle1, circle2);
                        }
                    }
                }
                else
                {
                    if (circle2.Plane.ZAxis.Z > 0)
                    {
                        if (option)
                        {
                            resultInXY = GetInteriorSecondLine(circle1, circle2);
                        }
                        else
                        {
                            resultInXY = GetInteriorFirstLine(circle1, circle2);
                        }
                    }
                    else
                    {
                        if (option)
                        {
                            resultInXY = GetExteriorSecondLine(circle1, circle2);
                        }
                        else
                        {
                            resultInXY = GetExteriorFirstLine(circle1, circle2);
                        }
                    }
                }

                Line backInSpace = resultInXY;
                backInSpace.Transform(antitrans);

                // The XY line was computed from centres and radii only, so its ends are projected
                // onto each 3D circle. The returned line runs from circle1 to circle2.
                result = new Line(circle1_3D.ClosestPoint(backInSpace.From), circle2_3D.ClosestPoint(backInSpace.To));

            }
            else
            {
                // Coincident centres (within tolerance) have no direction between them, so no
                // frame can be built; callers get an exception instead of Line.Unset.
                throw new Exception("ELDEREX:CircleTools:GetLineBetween2CirclesIn3D:2 circles have the same center");
            }

            return result;
        }

        /// <summary>
        /// Take any 3d list of circles oriented arround z axis
        /// Return the two wound curve sets, moved back from the XY projection
        /// </summary>
        public static Tuple<Curve[], Curve[]> WindAroundPin(List<Circle> arg_circles3d, double arg_tolerance)
        {
            // Project the circles on the XY plane
            Tuple<List<Circle>, Plane> mytuple = ProjectCirclesOnXYplane(arg_circles3d);
            // Both windings use the same projected circles, and Item2 is the plane they were
            // projected from, which is needed to map the results back. The two XY routines differ
            // only in which tangent of each pair they pick, so the two results pass on opposite
            // sides of the pins.
            List<Circle> circlesXY = mytuple.Item1;
            Curve[] result1XY = WindAroundPinsCirclesXYOriented1(circlesXY, arg_tolerance);
            Curve[] result2XY = WindAroundPinsCirclesXYOriented2(circlesXY, arg_tolerance);

            // Move back the curve in 3d
            Transform antitrans = Transform.PlaneToPlane(Plane.WorldXY, mytuple.Item2);
            Curve[] result13D = new Curve[result1XY.Length];
            for (int i = 0; i < result1XY.Length; i++)
            {
                // Each curve is duplicated before the transform, so the XY arrays are left as they
                // were.
                Curve c = result1XY[i].DuplicateCurve();
                c.Transform(antitrans);
                result13D[i] = c;
            }

            Curve[] result23D = new Curve[result2XY.Length];
            for (int i = 0; i < result2XY.Length; i++)
            {
                Curve c = result2XY[i].DuplicateCurve();
                c.Transform(antitrans);
                result23D[i] = c;
            }

            return new Tuple<Curve[], Curve[]>(result13D, result23D);
        }


        /// <summary>
        ///  Take any 3d list of circles
        ///  project them on XY, organise them counter clock wise
        ///  and joins them in counter clock wise to imitate a thin threat
        /// </summary>
        public static Curve[] WindAroundPinsCirclesXYOriented1(List<Circle> arg_circlesXY, double tolerance)
        {
            // Treats the list as an open chain: n circles give n-1 tangent lines and 2(n-1) result
            // slots. Even slots hold a corner curve and odd slots the next line. Slots whose lines
            // are invalid stay null, and a single circle yields an empty array.
            Curve[] resultCrv = new Curve[(arg_circlesXY.Count - 1) *2];
            // for each pair of circles, computes a line tangent to both circles
            Line[] lst_lines = new Line[arg_circlesXY.Count-1];

            for (int i = 0; i < arg_circlesXY.Count - 1; i++)
            {
                Circle circle1 = arg_circlesXY[i];
                Circle circle2 = arg_circlesXY[i + 1];



                // Same selection table as GetOriented1, written out inline.
                if(circle1.Plane.ZAxis.Z > 0)
                {
                    if(circle2.Plane.ZAxis.Z > 0)
                    {
                        lst_lines[i] = GetExteriorFirstLine(circle1,circle2);
                    }
                    else
                    {
                        lst_lines[i] = GetInteriorFirstLine(circle1,circle2);
                    }
                }
                else
                {
                    if(circle2.Plane.ZAxis.Z > 0)
                    {
                        lst_lines[i] = GetInteriorSecondLine(circle1,circle2);
                    }
                    else
                    {
                        lst_lines[i] = GetExteriorSecondLine(circle1,circle2);
                    }
                }

            }

            List<Arc> arcs = new List<Arc>();

            for (int i = 0; i < lst_lines.Length; i++)
            {
                if (lst_lines[i].IsValid && lst_lines[(i + 1) % lst_lines.Length].IsValid)
                {
                    Point3d end = lst_lines[i].To;
                    Vector3d tan = lst_lines[i].Direction;
                    Point3d start = lst_lines[(i + 1) % lst_lines.Length].From;

                    // The arc leaves the end of the incoming line along that line's direction and
                    // ends where the next line starts, so line and arc meet without a kink.
                    Arc arc = new Arc(end, tan, start);
                    // When the two tangent points coincide, or the arc is shorter than tolerance,
                    // the arc is degenerate. A full circle is used instead, with its seam moved to
                    // the incoming line's end so that it starts and ends there. The circle taken
                    // is at index (i + 1) modulo the line count, which for the last i is circle 0.
                    if(!arc.IsValid || arc.Length < tolerance)
                    {
                        Curve crv = arg_circlesXY[(i + 1) % lst_lines.Length].ToNurbsCurve();
                        double d = 0.0;
                        crv.ClosestPoint(lst_lines[i].To,out d);
                        crv.ChangeClosedCurveSeam(d);
                        resultCrv[i*2] = crv;
                    }
                    else
                    {
                        arcs.Add(arc);
                        resultCrv[i*2] = arc.ToNurbsCurve();
                    }
                    resultCrv[i*2+1] = lst_lines[(i + 1) % lst_lines.Length].ToNurbsCurve();
                }
            }
            return resultCrv;

        }

        /// <summary>
        ///  Take any 3d list of circles
        ///  project them on XY, organize them counter clock wise
        ///  and joins them in counter clock wise (but inside) to imitate a thin threat
        /// </summary>
        public static Curve[] WindAroundPinsCirclesXYOriented2(List<Circle> arg_circlesXY, double tolerance)
        {

            // Mirror of WindAroundPinsCirclesXYOriented1: every branch picks the other member of
            // the First/Second pair, as GetOriented2 does, so the chain passes on the other side
            // of each pair.
            Curve[] resultCrv = new Curve[(arg_circlesXY.Count - 1) * 2];

            // for each pair of circles, computes a line tangent to both circles
            Line[] lst_lines = new Line[arg_circlesXY.Count - 1];

            for (int i = 0; i < arg_circlesXY.Count - 1; i++)
            {
                Circle circle1 = arg_circlesXY[i];
                Circle circle2 = arg_circlesXY[i + 1];

                if (circle1.Plane.ZAxis.Z > 0)
                {
                    if (circle2.Plane.ZAxis.Z > 0)
                    {
                        lst_lines[i] = GetExteriorSecondLine(circle1, circle2);
                    }
                    else
                    {
                        lst_lines[i] = GetInteriorSecondLine(circle1, circle2);
                    }
                }
                else
                {
                    if (circle2.Plane.ZAxis.Z > 0)
                    {
                        lst_lines[i] = GetInteriorFirstLine(circle1, circle2);
                    }
                    else
                    {
                        lst_lines[i] = GetExteriorFirstLine(circle1, circle2);
                    }
                }

            }

            List<Arc> arcs = new List<Arc>();

            for (int i = 0; i < lst_lines.Length; i++)
            {
                if (lst_lines[i].IsValid && lst_lines[(i + 1) % lst_lines.Length].IsValid)
                {
                    Point3d end = lst_lines[i].To;
                    Vector3d tan = lst_lines[i].Direction;
                    Point3d start = lst_lines[(i + 1) % lst_lines.Length].From;

                    Arc arc = new Arc(end, tan, start);
                    if (!arc.IsValid || arc.Length < tolerance)
                    {
                        Curve crv = arg_circlesXY[(i + 1) % lst_lines.Length].ToNurbsCurve();
                        double d = 0.0;
                        crv.ClosestPoint(lst_lines[i].To, out d);
                        crv.ChangeClosedCurveSeam(d);
                        resultCrv[i * 2] = crv;
                    }
                    else
                    {
                        arcs.Add(arc);
                        resultCrv[i * 2] = arc.ToNurbsCurve();
                    }
                    resultCrv[i * 2 + 1] = lst_lines[(i + 1) % lst_lines.Length].ToNurbsCurve();

                }
            }
            return resultCrv;

        }

        /// <summary>
        ///  Take any 3d list of circles
        ///  project them on XY, organise them counter clock wise
        ///  and joins them in counter clock wise
        /// </summary>
        public static Curve[] RubberBandFromCirclesXYOriented1(List<Circle> arg_circlesXY, double tolerance)
        {
            // Closed version: circle i is paired with circle (i + 1) modulo n, so n circles give n
            // lines and 2n slots, and the last line returns to circle 0. Here the line count
            // equals the circle count, so the fallback full circle is always the one the incoming
            // line ends on.
            Curve[] resultCrv = new Curve[arg_circlesXY.Count * 2];

            // for each pair of circles, computes a line tangent to both circles
            Line[] lst_lines = new Line[arg_circlesXY.Count];

            for (int i = 0; i < arg_circlesXY.Count; i++)
            {
                Circle circle1 = arg_circlesXY[i];
                Circle circle2 = arg_circlesXY[(i + 1)%arg_circlesXY.Count];



                if (circle1.Plane.ZAxis.Z > 0)
                {
                    if (circle2.Plane.ZAxis.Z > 0)
                    {
                        lst_lines[i] = GetExteriorFirstLine(circle1, circle2);
                    }
                    else
                    {
                        lst_lines[i] = GetInteriorFirstLine(circle1, circle2);
                    }
                }
                else
                {
                    if (circle2.Plane.ZAxis.Z > 0)
                    {
                        lst_lines[i] = GetInteriorSecondLine(circle1, circle2);
                    }
                    else
                    {
                        lst_lines[i] = GetExteriorSecondLine(circle1, circle2);
                    }
                }

            }

            List<Arc> arcs = new List<Arc>();

            for (int i = 0; i < lst_lines.Length; i++)
            {
                if (lst_lines[i].IsValid && lst_lines[(i + 1) % lst_lines.Length].IsValid)
                {
                    Point3d end = lst_lines[i].To;
                    Vector3d tan = lst_lines[i].Direction;
                    Point3d start = lst_lines[(i + 1) % lst_lines.Length].From;

                    Arc arc = new Arc(end, tan, start);
                    if (!arc.IsValid || arc.Length < tolerance)
                    {
                        Curve crv = arg_circlesXY[(i + 1) % lst_lines.Length].ToNurbsCurve();
                        double d = 0.0;
                        crv.ClosestPoint(lst_lines[i].To, out d);
                        crv.ChangeClosedCurveSeam(d);
                        resultCrv[i * 2] = crv;
                    }
                    else
                    {
                        arcs.Add(arc);
                        resultCrv[i * 2] = arc.ToNurbsCurve();
                    }
                    resultCrv[i * 2 + 1] = lst_lines[(i + 1) % lst_lines.Length].ToNurbsCurve();
                }
            }
            return resultCrv;

        }



        //Quick Simple OLD TOOL
        /// <summary>
        ///  Take any 3d list of circles
        ///  project them on XY, organize them counter clock wise
        ///  and joins them in counter clock wise (but inside)
        /// </summary>
        public static Curve[] RubberBandFromCirclesXYOriented2(List<Circle> arg_circlesXY, double tolerance)
        {

            // Closed loop built with the GetOriented2 table, so compared with the first
            // tolerance-based closed routine the band goes round the other side of each pair.
            Curve[] resultCrv = new Curve[arg_circlesXY.Count * 2];
            // for each pair of circles, computes a line tangent to both circles
            Line[] lst_lines = new Line[arg_circlesXY.Count];

            for (int i = 0; i < arg_circlesXY.Count; i++)
            {
                Circle circle1 = arg_circlesXY[i];
                Circle circle2 = arg_circlesXY[(i + 1) % arg_circlesXY.Count];

                if (circle1.Plane.ZAxis.Z > 0)
                {
                    if (circle2.Plane.ZAxis.Z > 0)
                    {
                        lst_lines[i] = GetExteriorSecondLine(circle1, circle2);
                    }
                    else
                    {
                        lst_lines[i] = GetInteriorSecondLine(circle1, circle2);
                    }
                }
                else
                {
                    if (circle2.Plane.ZAxis.Z > 0)
                    {
                        lst_lines[i] = GetInteriorFirstLine(circle1, circle2);
                    }
                    else
                    {
                        lst_lines[i] = GetExteriorFirstLine(circle1, circle2);
                    }
                }

            }

            List<Arc> arcs = new List<Arc>();

            for (int i = 0; i < lst_lines.Length; i++)
            {
                if (lst_lines[i].IsValid && lst_lines[(i + 1) % lst_lines.Length].IsValid)
                {
                    Point3d end = lst_lines[i].To;
                    Vector3d tan = lst_lines[i].Direction;
                    Point3d start = lst_lines[(i + 1) % lst_lines.Length].From;

                    Arc arc = new Arc(end, tan, start);
                    if (!arc.IsValid || arc.Length < tolerance)
                    {
                        Curve crv = arg_circlesXY[(i + 1) % lst_lines.Length].ToNurbsCurve();
                        double d = 0.0;
                        crv.ClosestPoint(lst_lines[i].To, out d);
                        crv.ChangeClosedCurveSeam(d);
                        resultCrv[i * 2] = crv;
                    }
                    else
                    {
                        arcs.Add(arc);
                        resultCrv[i * 2] = arc.ToNurbsCurve();
                    }
                    resultCrv[i * 2 + 1] = lst_lines[(i + 1) % lst_lines.Length].ToNurbsCurve();

                }
            }
            return resultCrv;

        }

        public static Curve[] RubberBandFromCirclesXYOrientedJustCirclesUsed(List<Circle> arg_circlesXY)
        {

            // Returns the circles themselves, with no tangents. Slot 2i holds circle i and slot
            // 2i+1 holds circle i+1, wrapping at the end, so every circle appears twice. An empty
            // list gives an empty array.
            Curve[] resultCrv = new Curve[arg_circlesXY.Count * 2];

            // for each pair of circles, computes a line tangent to both circles
            for (int i = 0; i < arg_circlesXY.Count; i++)
            {
                Circle circle1 = arg_circlesXY[i];
                Circle circle2 = arg_circlesXY[(i + 1) % arg_circlesXY.Count];

                Curve crv1 = (circle1.ToNurbsCurve());
                Curve crv2 = (circle2.ToNurbsCurve());

                resultCrv[i * 2] = crv1;
                resultCrv[i * 2 + 1] = crv2;
            }
            return resultCrv;
        }


        //Tools for RubberBandOrientedCircles function

        ///
        /// Take any 3d list of circles oriented around the z axis
        /// project them on XY, organise them counter clock wise
        /// and joins them in counter clock wise
        /// Return the two curve sets moved back from the projection plane
        public static Tuple<Curve[], Curve[]> RubberBandOrientedCircles(List<Circle> arg_circles3d, double arg_tolerance)
        {
            // Project the circles on the XY plane
            Tuple<List<Circle>, Plane> mytuple = ProjectCirclesOnXYplane(arg_circles3d);
            // Closed-loop counterpart of WindAroundPin: the same projection, the two opposite
            // bands from the tolerance-based XY routines, and the same mapping back with the
            // inverse of the projection transform.
            List<Circle> circlesXY = mytuple.Item1;

            Curve[] result1XY = RubberBandFromCirclesXYOriented1(circlesXY, arg_tolerance);
            Curve[] result2XY = RubberBandFromCirclesXYOriented2(circlesXY, arg_tolerance);

            // Move back the curve in 3d
            Transform antitrans = Transform.PlaneToPlane(Plane.WorldXY, mytuple.Item2);
            Curve[] result13D = new Curve[result1XY.Length];
            for (int i = 0; i < result1XY.Length; i++)
            {
                Curve c = result1XY[i].DuplicateCurve();
                c.Transform(antitrans);
                result13D[i] = c;
            }

            Curve[] result23D = new Curve[result2XY.Length];
            for (int i = 0; i < result2XY.Length; i++)
            {
                Curve c = result2XY[i].DuplicateCurve();
                c.Transform(antitrans);
                result23D[i] = c;
            }

            return new Tuple<Curve[], Curve[]>(result13D, result23D);
        }

        public static Curve[] RubberBandFromCirclesXYOriented1(List<Circle> arg_circlesXY)
        {

            // Overload without tolerance. Lines come from GetOriented1, every corner becomes an
            // arc with no full-circle fallback, and the pieces are joined instead of returned in
            // fixed slots.
            List<Curve> resultCrv = new List<Curve>();

            // for each pair of circles, computes a line tangent to both circles
            Line[] lst_lines = new Line[arg_circlesXY.Count];

            for (int i = 0; i < arg_circlesXY.Count; i++)
            {
                Circle circle1 = arg_circlesXY[i];
                Circle circle2 = arg_circlesXY[(i + 1) % arg_circlesXY.Count];

                lst_lines[i] = GetOriented1(circle1,circle2);

            }

            List<Arc> arcs = new List<Arc>();

            for (int i = 0; i < lst_lines.Length; i++)
            {
                if (lst_lines[i].IsValid && lst_lines[(i + 1) % lst_lines.Length].IsValid)
                {
                    Point3d end = lst_lines[i].To;
                    Vector3d tan = lst_lines[i].Direction;
                    Point3d start = lst_lines[(i + 1) % lst_lines.Length].From;

                    Arc arc = new Arc(end, tan, start);

                    arcs.Add(arc);
                    resultCrv.Add(arc.ToNurbsCurve());

                    // The list gets the arc at circle i+1 and then line i. The order does not
                    // matter because JoinCurves links pieces by their end points. Skipped pairs
                    // leave gaps, so the join can return several open curves instead of one closed
                    // loop.
                    resultCrv.Add(lst_lines[i].ToNurbsCurve());
                }
            }

            return Curve.JoinCurves(resultCrv);
        }

        public static Line GetOriented1(Circle circle1, Circle circle2)
        {
            // Picks the tangent for a pair from the signs of the normals' Z. Both positive gives
            // the exterior tangent touching to the right of the c1-to-c2 direction, and both
            // negative the exterior one on the left. Mixed signs give one of the crossing
            // tangents.
            Line result = Line.Unset;
            if (circle1.Plane.ZAxis.Z > 0)
            {
                if (circle2.Plane.ZAxis.Z > 0)
                {

                    result = GetExteriorFirstLine(circle1, circle2);

                }
                else
                {

                    result = GetInteriorFirstLine(circle1, circle2);

                }

            }
            else
            {
                if (circle2.Plane.ZAxis.Z > 0)
                {

                    result = GetInteriorSecondLine(circle1, circle2);

                }
                else
                {

                    result = GetExteriorSecondLine(circle1, circle2);

                }

            }

            return result;
        }

        public static Curve[] RubberBandFromCirclesXYOriented2(List<Circle> arg_circlesXY)
        {

            List<Curve> resultCrv = new List<Curve>();

            // for each pair of circles, computes a line tangent to both circles
            Line[] lst_lines = new Line[arg_circlesXY.Count];

            for (int i = 0; i < arg_circlesXY.Count; i++)
            {
                Circle circle1 = arg_circlesXY[i];
                Circle circle2 = arg_circlesXY[(i + 1) % arg_circlesXY.Count];

                lst_lines[i] = GetOriented2(circle1,circle2);
            }

            List<Arc> arcs = new List<Arc>();

            for (int i = 0; i < lst_lines.Length; i++)
            {
                if (lst_lines[i].IsValid && lst_lines[(i + 1) % lst_lines.Length].IsValid)
                {
                    Point3d end = lst_lines[i].To;
                    Vector3d tan = lst_lines[i].Direction;
                    Point3d start = lst_lines[(i + 1) % lst_lines.Length].From;

                    Arc arc = new Arc(end, tan, start);

                    arcs.Add(arc);
                    resultCrv.Add(arc.ToNurbsCurve());

                    resultCrv.Add(lst_lines[i].ToNurbsCurve());

                }
            }

            return Curve.JoinCurves(resultCrv);
        }
        public static Line GetOriented2(Circle circle1, Circle circle2)
        {
            // Same table as GetOriented1 with First and Second swapped on every branch, so for
            // each sign combination it returns the tangent on the other side.
            Line result = Line.Unset;
            if (circle1.Plane.ZAxis.Z > 0)
            {
                if (circle2.Plane.ZAxis.Z > 0)
                {

                    result = GetExteriorSecondLine(circle1, circle2);

                }
                else
                {

                    result = GetInteriorSecondLine(circle1, circle2);

                }

            }
            else
            {
                if (circle2.Plane.ZAxis.Z > 0)
                {

                    result = GetInteriorFirstLine(circle1, circle2);

                }
                else
                {

                    result = GetExteriorFirstLine(circle1, circle2);

                }

            }
            return result;
        }





        public static List<Circle> RecursiveCircles(
            List<Circle> circlesPattern,
            int nRecursion,
            double radiusLimit,
            int numberLimit,
            bool usePlane)
        {
            // The largest circle of the pattern becomes the reference and the others form the
            // motif; on ties the earlier index wins. Each generation maps the motif onto every
            // circle of the current set as if that circle were the reference, so the pattern
            // repeats inside itself.
            int idBiggestInPattern = 0;
            double max = 0.0;
            for (int i = 0; i < circlesPattern.Count; i++)
            {
                if (circlesPattern[i].Radius > max)
                {
                    idBiggestInPattern = i;
                    max = circlesPattern[i].Radius;
                }
            }

            // An empty pattern makes this index out of range.
            Circle refCircle = circlesPattern[idBiggestInPattern];
            List<Circle> circlesSmallerRef = new List<Circle>();
            for (int i = 0; i < circlesPattern.Count; i++)
            {
                if (i != idBiggestInPattern)
                {
                    circlesSmallerRef.Add(circlesPattern[i]);
                }
            }

            List<Circle> result = new List<Circle>();
            // Generation 0 is the reference circle alone; it goes into the result when the first
            // pass ends.
            List<Circle> currentSetOfCircles = new List<Circle> { refCircle };

            int count = 0;
            // At most nRecursion + 1 passes run. The numberLimit test is made before a pass, so
            // the last pass can push the result past numberLimit by a whole generation. The loop
            // also ends when no transformed circle reached radiusLimit.
            while (count <= nRecursion && currentSetOfCircles.Count > 0 && result.Count <= numberLimit)
            {
                // create new set of circle with transformed circle patterns
                count++;
                List<Circle> newSet = new List<Circle>();
                foreach (Circle circleCible in currentSetOfCircles)
                {
                    // center alignement
                    Transform trans = Transform.Translation(circleCible.Center - refCircle.Center);
                    // rotation alignement
                    if (usePlane)
                    {
                        // With usePlane, the plane-to-plane map replaces the translation, so the
                        // motif also follows the target circle's rotation; without it the motif is
                        // only moved.
                        trans = Transform.PlaneToPlane(refCircle.Plane, circleCible.Plane);
                    }

                    // The scale about the target centre by the radius ratio is applied after the
                    // alignment. Example: reference radius 10 and target radius 5 give factor 0.5,
                    // so a motif circle of radius 4 becomes 2.
                    Transform trans2 = Transform.Multiply(
                        Transform.Scale(circleCible.Center, circleCible.Radius / refCircle.Radius), trans);

                    // transfrom the list with the transformation mote
                    foreach (Circle circleBuild in circlesSmallerRef)
                    {
                        Circle transformed = circleBuild;
                        transformed.Transform(trans2);
                        // Circles below radiusLimit are dropped and get no children, which bounds
                        // the depth as the radii shrink.
                        if (transformed.Radius >= radiusLimit) // Apollonian - stop condition
                        {
                            newSet.Add(transformed);
                        }
                    }
                }
                // The current set is stored before moving on, so every generation that ran ends up
                // in the result, including the reference circle.
                result.AddRange(currentSetOfCircles);
                currentSetOfCircles.Clear();
                currentSetOfCircles.AddRange(newSet);
            }
            return result;
        }


        ///<summary>
        /// create the 3rd circle from 2 circles to obtain 3 circle tangents
        /// </summary>
        public static Circle CircleFrom2Circles(Circle c1, Circle c2)
        {
            // Smallest circle enclosing both, touching each from inside on the line through their
            // centres: radius (d + r1 + r2)/2, centre (d + r2 - r1)/2 from c1's centre. Example:
            // r1 = 1 at the origin and r2 = 2 at (5,0) give gap 2, centre (3,0) and radius 4,
            // reaching from -1 to 7. The result takes c1's plane.
            Line line = new Line(c1.Center, c2.Center);
            double dist = line.Length - c1.Radius - c2.Radius;
            Point3d center = line.PointAtLength(c2.Radius + dist / 2.0);
            return new Circle(c1.Plane, center, c1.Radius + c2.Radius + dist / 2.0);
        }



        //This code finds the centers of the three tangent circles
        // return the list of 3 circles and 2 solution for the 4th circle
        public static List<Circle> ThreeCirclesTangent(double R1, double R2, double R3)
        {
            // Centers of the three tangent circles
            double cx3 = ((R1 + R3) * (R1 + R3) - (R2 + R3) * (R3 + R2) + (R1 + R2) * (R1 + R2))
                        / (2 * (R1 + R2));
            // c1 sits at the origin and c2 on +X at R1 + R2, so they touch. c3's centre is R1 + R3
            // from c1 and R2 + R3 from c2, and intersecting those two distance circles gives x =
            // (a² - b² + d²)/(2d). y takes the positive root, so c3 lies above the X axis.
            // Example: all radii 1 give x = 1 and y = √3, an equilateral layout.
            double cy3 = Math.Sqrt((R1 + R3) * (R1 + R3) - cx3 * cx3);

            // Euclidean plane assignment for the circles
            Point3d p1 = Point3d.Origin;
            Point3d p2 = new Point3d(R1 + R2, 0, 0);
            Point3d p3 = new Point3d(cx3, cy3, 0);
            Circle c1 = new Circle(p1, R1);
            Circle c2 = new Circle(p2, R2);
            Circle c3 = new Circle(p3, R3);

            // Direction from the middle of the other two centers through the third circle
            Vector3d v = (p3 - (p1 + p2) / 2);
            // For each circle, a direction from the midpoint of the other two centres through its
            // own centre gives one point on its far side and one on its near side. Their curve
            // parameters seed the two tangent-circle fits below.
            v.Unitize();

            // Outer and inner points on the third circle along that direction
            Point3d p4 = p3 + v * R3;
            Point3d p5 = p3 - v * R3;


            Vector3d v2 = p2 - (p1 + p3) / 2;
            v2.Unitize();

            Point3d p6 = p2 + v2 * R2;
            Point3d p7 = p2 - v2 * R2;

            Vector3d v3 = p1 - (p2 + p3) / 2;
            v3.Unitize();

            Point3d p8 = p1 + v3 * R1;
            Point3d p9 = p1 - v3 * R1;


            //Center and radius of the fourth circle
            double tFar3;
            // ClosestParameter turns each seed point into a parameter on its circle, the form
            // TryFitCircleTTT takes.
            c3.ClosestParameter(p4, out tFar3);
            double tNear3;
            c3.ClosestParameter(p5, out tNear3);

            double tFar2;
            c2.ClosestParameter(p6, out tFar2);
            double tNear2;
            c2.ClosestParameter(p7, out tNear2);

            double tFar1;
            c1.ClosestParameter(p8, out tFar1);
            double tNear1;
            c1.ClosestParameter(p9, out tNear1);

            // Seeded with the far points, the fit aims at the circle enclosing all three; seeded
            // with the near points, it aims at the small circle in the gap between them. Only c4
            // is checked for validity.
            Circle c4 = Circle.TryFitCircleTTT(c1.ToNurbsCurve(), c2.ToNurbsCurve(), c3.ToNurbsCurve(), tFar1, tFar2, tFar3);
            Circle c4b = Circle.TryFitCircleTTT(c1.ToNurbsCurve(), c2.ToNurbsCurve(), c3.ToNurbsCurve(), tNear1, tNear2, tNear3);
            // If the outer fit fails, the largest of the three pairwise enclosing circles stands
            // in for it. That circle touches two of the circles but not necessarily the third.
            if (!c4.IsValid)
            {
                Circle c4new = CircleFrom2Circles(c1, c2);
                Circle c4new2 = CircleFrom2Circles(c1, c3);
                Circle c4new3 = CircleFrom2Circles(c2, c3);

                c4 = c4new;
                if (c4new2.Radius > c4.Radius)
                {
                    c4 = c4new2;
                }
                if (c4new3.Radius > c4.Radius)
                {
                    c4 = c4new3;
                }


            }

            // The order is fixed: the three tangent circles at 0 to 2, the outer circle at 3 and
            // the inner one at 4. The three-radius gasket overload reads indices 0 to 3.
            return new List<Circle> { c1, c2, c3, c4, c4b };

        }

        public static Tuple<DataTree<Circle>, DataTree<Curve>> ApollonianCircleFromClosedPlanarCurve(Curve curve, int limitRecursion, double limitRadius, double tolerance, bool parallel = true)
        {
            // Fills a closed planar region with packed circles. The region is first split into
            // wedges so that each piece has three segments, since DivideCurveWithApollonianCircle
            // needs at least three. ApollonianDivide then fills the pieces generation by
            // generation, starting at path 0.
            List<Curve> lst_curvesToCut = new List<Curve> { curve };

            Curve[] curveSegments = curve.DuplicateSegments();

            //let's create more and smaller curves to cut to get better result
            if (curveSegments.Length > 3)
            {
                Polyline pline;
                // Regions with three or fewer segments are cut as they are. The polyline
                // approximation is used only for its centre point; if the curve does not convert
                // to a single polyline, the whole curve is cut as it is.
                if (curve.ToPolyline(tolerance, 0.01, tolerance * 100.0, Double.MaxValue)?.TryGetPolyline(out pline) == true)
                {
                    Point3d barycentre = pline.CenterPoint();

                    lst_curvesToCut.Clear();
                    foreach (Curve crv in curveSegments)
                    {
                        // Each wedge runs along one segment, then straight to the centre point and
                        // back to the segment's start, so it closes on itself with three segments.
                        PolyCurve benzene = new PolyCurve();
                        benzene.Append(crv);
                        Point3d centralPoint = crv.PointAtEnd;
                        benzene.Append(new LineCurve(centralPoint, barycentre));
                        benzene.Append(new LineCurve(barycentre, crv.PointAtStart));
                        lst_curvesToCut.Add(benzene);
                    }
                }
            }

            DataTree<Circle> dt_circles = new DataTree<Circle>();
            DataTree<Curve> dt_curves = new DataTree<Curve>();

            // Generations start at 0 here, so the first circles land on path {0}; both trees are
            // filled in place.
            ApollonianDivide(lst_curvesToCut, limitRadius, limitRecursion, tolerance, 0, parallel,
                            ref dt_circles, ref dt_curves);

            return new Tuple<DataTree<Circle>, DataTree<Curve>>(dt_circles, dt_curves);
        }

        public static void ApollonianDivide(List<Curve> lst_curvesToCut,
                     double limitRadius, int limitRecursion, double tolerance, int count, bool parallel,
                     ref DataTree<Circle> dt_circles, ref DataTree<Curve> dt_curves)
        {

            // Each pass tries to inscribe one circle in every region of the current generation. A
            // circle of at least limitRadius is stored on path {count} together with the leftover
            // regions, which become the next generation; regions whose fit fails or is too small
            // are dropped. The do-while runs one pass even when count already reaches
            // limitRecursion, and stops once count reaches it or no region is left.
            if (parallel)
            {
                do
                {
                    GH_Path path = new GH_Path(count);
                    ConcurrentBag<Curve> cb_NewCurvesToCut = new ConcurrentBag<Curve>();
                    ConcurrentBag<Circle> cb_circles = new ConcurrentBag<Circle>();

                    // Results go into concurrent bags and are copied into the trees only after the
                    // loop, so the DataTrees are never touched from worker threads. Bag order is
                    // not fixed, so items within a branch can come out in a different order from
                    // run to run.
                    Parallel.ForEach(
                                        lst_curvesToCut, curveToCut =>
                        {
                            Curve[] dividedCurves;
                            Circle circle;
                            if (DivideCurveWithApollonianCircle(curveToCut, tolerance, out dividedCurves, out circle))
                            {

                                if (circle.Radius >= limitRadius)
                                {
                                    foreach (Curve crv in dividedCurves)
                                    {
                                        cb_NewCurvesToCut.Add(crv);
                                    }
                                    cb_circles.Add(circle);

                                }
                            }
                        }
                    );

                    dt_curves.AddRange(cb_NewCurvesToCut, path);
                    dt_circles.AddRange(cb_circles, path);

                    // A list copy of this generation's pieces becomes the input of the next pass.
                    lst_curvesToCut = cb_NewCurvesToCut.ToArray().ToList();

                    count++;

                } while (count < limitRecursion && lst_curvesToCut.Count > 0);
            }
            else
            {
                // Sequential path with the same rules; circles and pieces are added in input order
                // during the scan.
                do
                {
                    GH_Path path = new GH_Path(count);
                    List<Curve> lst_NewCurvesToCut = new List<Curve>();

                    foreach (Curve curveToCut in lst_curvesToCut)
                    {
                        Curve[] dividedCurves;
                        Circle circle;
                        if (DivideCurveWithApollonianCircle(curveToCut, tolerance, out dividedCurves, out circle))
                        {

                            if (circle.Radius >= limitRadius)
                            {
                                lst_NewCurvesToCut.AddRange(dividedCurves);
                                dt_curves.AddRange(dividedCurves, path);
                                dt_circles.Add(circle, path);
                            }
                        }

                    }
                    lst_curvesToCut = lst_NewCurvesToCut;
                    count++;
                } while (count < limitRecursion && lst_curvesToCut.Count > 0);
            }

        }


        // gasket tools
        public static Tuple<DataTree<Circle>, DataTree<Curve>> ApollonianGasket(Circle arg_circle, double ratio, int limitRecursion,
                                                                        double limitRadius, double tolerance, bool parallel = true)
        {
            // Two circles with radii ratio·R and (1 - ratio)·R fill the circle's diameter. The
            // leftover regions between them and the rim are the first regions to fill.
            Tuple<List<Circle>, Curve[]> mytopresult =
                CutCircleWithOneCircle(arg_circle, ratio, tolerance);


            List<Curve> lst_curvesToCut = new List<Curve>();
            lst_curvesToCut.AddRange(mytopresult.Item2);
            DataTree<Circle> dt_circles = new DataTree<Circle>();
            DataTree<Curve> dt_curves = new DataTree<Curve>();
            // Path {0} holds the input circle and path {1} the first cut circles and regions, so
            // ApollonianDivide continues at 2.
            GH_Path path2 = new GH_Path(0);
            dt_circles.Add(arg_circle, path2);
            path2 = new GH_Path(1);
            dt_circles.AddRange(mytopresult.Item1, path2);
            dt_curves.AddRange(mytopresult.Item2, path2);

            ApollonianDivide(lst_curvesToCut, limitRadius, limitRecursion, tolerance, 2, parallel,
                                ref dt_circles, ref dt_curves);

            return new Tuple<DataTree<Circle>, DataTree<Curve>>(dt_circles, dt_curves);




        }

        public static Tuple<DataTree<Circle>, DataTree<Curve>> ApollonianGasket(
            double R1, double R2, double R3, int limitRecursion, double limitRadius,
            double tolerance, bool parallel = true)
        {
            // Three mutually tangent circles and the circle around them (index 3) seed the
            // packing.
            List<Circle> lst_circles = ThreeCirclesTangent(R1, R2, R3);
            List<Circle> lst_circlesTangent = new List<Circle> { lst_circles[0], lst_circles[1], lst_circles[2] };


            // The regions left after subtracting the three discs from the outer disc are the seeds
            // for ApollonianDivide.
            Curve[] cv_difference = Curve.CreateBooleanDifference(lst_circles[3].ToNurbsCurve(),
                                        new List<Curve> {lst_circles[0].ToNurbsCurve(),
                                                        lst_circles[1].ToNurbsCurve(),
                                                        lst_circles[2].ToNurbsCurve() }, tolerance);

            List<Curve> lst_curvesToCut = new List<Curve>();
            lst_curvesToCut.AddRange(cv_difference);

            DataTree<Circle> dt_circles = new DataTree<Circle>();
            DataTree<Curve> dt_curves = new DataTree<Curve>();
            GH_Path path2 = new GH_Path(0);
            dt_circles.Add(lst_circles[3], path2);
            path2 = new GH_Path(1);
            dt_circles.AddRange(lst_circlesTangent, path2);
            dt_curves.AddRange(cv_difference, path2);



            ApollonianDivide(lst_curvesToCut, limitRadius, limitRecursion, tolerance, 2, parallel,
                                ref dt_circles, ref dt_curves);

            return new Tuple<DataTree<Circle>, DataTree<Curve>>(dt_circles, dt_curves);
        }



        public static Tuple<DataTree<Circle>, DataTree<Curve>> ApollonianGasket(
                            Circle arg_circle, int number, int limitRecursion,
                            double limitRadius,
                            double tolerance, bool parallel = true)
        {
            // A ring of equal circles touching the rim and each other, plus a central circle when
            // number exceeds 2, seeds the packing. The path layout is the same as in the other
            // overloads.
            Tuple<List<Circle>, Curve[]> mytopresult =
                CutCircleWithCirclesAround(arg_circle, number, tolerance);


            List<Curve> lst_curvesToCut = new List<Curve>();
            lst_curvesToCut.AddRange(mytopresult.Item2);
            DataTree<Circle> dt_circles = new DataTree<Circle>();
            DataTree<Curve> dt_curves = new DataTree<Curve>();
            GH_Path path2 = new GH_Path(0);
            dt_circles.Add(arg_circle, path2);
            path2 = new GH_Path(1);
            dt_circles.AddRange(mytopresult.Item1, path2);
            dt_curves.AddRange(mytopresult.Item2, path2);

            ApollonianDivide(lst_curvesToCut, limitRadius, limitRecursion, tolerance, 2, parallel,
                                ref dt_circles, ref dt_curves);

            return new Tuple<DataTree<Circle>, DataTree<Curve>>(dt_circles, dt_curves);
        }


        public static Tuple<List<Circle>, Curve[]> CutCircleWithCirclesAround(Circle circle, int number, double tolerance)
        {
            //parameters check
            if (number < 2)
            {
                // Fewer than two ring circles are raised to two.
                number = 2;
            }

            double angle = Math.PI / number;
            // Each ring circle touches its two neighbours and the outer rim. With angle π/n, (R -
            // r)·sin(angle) = r, so r = R / (1 + 1/sin(angle)). Example: n = 6 gives sin = 0.5 and
            // r = R/3; n = 2 gives r = R/2.
            double radius = circle.Radius / (1 + 1 / Math.Sin(angle));

            // The central circle touches every ring circle from inside the ring, so its radius is
            // R - 2r. For n = 2 this is 0, which is why it is only added for n > 2; for n = 6 it
            // is R/3, the same as the ring.
            double minimal_radius = circle.Radius - 2 * radius;

            List<Circle> lst_circles = new List<Circle>();
            List<Curve> lst_curveToCut = new List<Curve>();

            // The first centre lies on the plane's X axis at R - r from the centre. The others are
            // rotations of it by 2π/n about the plane normal through the centre.
            Point3d current = circle.Center + circle.Plane.XAxis * (circle.Radius - radius);
            for (int i = 0; i < number; i++)
            {
                double rotAngle = i * 2 * Math.PI / number;

                Point3d newpLoc = current;
                newpLoc.Transform(Transform.Rotation(rotAngle, circle.Plane.ZAxis, circle.Center));

                Circle newCircle = new Circle(circle.Plane, newpLoc, radius);
                lst_circles.Add(newCircle);

                lst_curveToCut.Add(newCircle.ToNurbsCurve());
            }
            if (number > 2)
            {
                Circle minimal_circle = new Circle(circle.Plane, circle.Center, minimal_radius);
                lst_circles.Add(minimal_circle);
                lst_curveToCut.Add(minimal_circle.ToNurbsCurve());
            }

            // The outer disc minus all ring and central discs leaves the gaps that later passes
            // fill.
            Curve[] dividedCurves = Curve.CreateBooleanDifference(circle.ToNurbsCurve(), lst_curveToCut, tolerance);

            return new Tuple<List<Circle>, Curve[]>(lst_circles, dividedCurves);
        }

        public static Tuple<List<Circle>, Curve[]> CutCircleWithOneCircle(Circle circle, double ratio, double tolerance)
        {
            // ratio is clamped to [0.001, 0.99] so that neither inner circle vanishes or equals
            // the outer one.
            if (ratio >= 1.0)
            {
                ratio = 0.99;
            }
            if (ratio <= 0.001)
            {
                ratio = 0.001;
            }

            // r1 + r2 = R, so the two circles sit at opposite ends of the diameter along the
            // plane's X axis, touch the rim from inside and touch each other. Example: R = 10 and
            // ratio 0.3 give r1 = 3 centred at +7 and r2 = 7 centred at -3, meeting at +4.
            double r1 = circle.Radius * ratio;
            double r2 = circle.Radius * (1.0 - ratio);

            Point3d p1 = circle.Center + circle.Plane.XAxis * (circle.Radius - r1);
            Circle circle1 = new Circle(circle.Plane, p1, r1);

            Point3d p2 = circle.Center - circle.Plane.XAxis * (circle.Radius - r2);
            Circle circle2 = new Circle(circle.Plane, p2, r2);
            List<Circle> lst_circles = new List<Circle>();
            lst_circles.Add(circle1);
            lst_circles.Add(circle2);

            List<Curve> lst_curveToCut = new List<Curve> { circle1.ToNurbsCurve(), circle2.ToNurbsCurve()};


            Curve[] dividedCurves = Curve.CreateBooleanDifference(circle.ToNurbsCurve(), lst_curveToCut, tolerance);

            return new Tuple<List<Circle>, Curve[]>(lst_circles, dividedCurves); ;


        }




        public static bool DivideCurveWithApollonianCircle(Curve curve, double tolerance,
                                                    out Curve[] dividedCurves, out Circle circle)
        {
            // On failure, dividedCurves stays null and circle stays Unset.
            dividedCurves = null;
            circle = Circle.Unset;
            bool result = false;

            // The area centroid is the reference point for the seed parameters on each of the
            // first three segments. Segments beyond the third are ignored, and fewer than three
            // segments return false.
            AreaMassProperties areaMP = AreaMassProperties.Compute(curve);

            Curve[] curveSegments = curve.DuplicateSegments();

            if (curveSegments.Length >= 3)
            {
                Curve curve1 = curveSegments[0];
                double t1;
                curve1.ClosestPoint(areaMP.Centroid, out t1);
                Curve curve2 = curveSegments[1];
                double t2;
                curve2.ClosestPoint(areaMP.Centroid, out t2);
                Curve curve3 = curveSegments[2];
                double t3;
                curve3.ClosestPoint(areaMP.Centroid, out t3);


                // Fits a circle tangent to the three segments near those parameters; an invalid
                // fit leaves result false.
                circle = Circle.TryFitCircleTTT(curve1, curve2, curve3, t1, t2, t3);
                if (circle.IsValid)
                {
                    // The pieces are whatever is left of the region after removing the disc. True
                    // is returned even if that difference yields no curve, so the circle still
                    // counts.
                    dividedCurves = Curve.CreateBooleanDifference(curve, circle.ToNurbsCurve(), tolerance);
                    result = true;
                }
            }


            return result;
        }

        public static Tuple<double, double, double> BestLines(Curve c1, Curve c2, Curve c3, int nDivisions)
        {
            // Looks for one parameter on each of three curves where the curves' in-plane normals
            // meet at points equally far from the curves. Every combination of nDivisions samples
            // per curve is tried, nDivisions³ in all. The plane fitted to the three midpoints
            // supplies the normal used to turn tangents into in-plane normals.
            Plane.FitPlaneToPoints(
                new List<Point3d> { c1.PointAtNormalizedLength(0.5),
                                    c2.PointAtNormalizedLength(0.5),
                                    c3.PointAtNormalizedLength(0.5) },
                out Plane plane);


            Tuple<List<Line>, List<double>> t1 = GetLinesParameters(c1, nDivisions, plane);
            Tuple<List<Line>, List<double>> t2 = GetLinesParameters(c2, nDivisions, plane);
            Tuple<List<Line>, List<double>> t3 = GetLinesParameters(c3, nDivisions, plane);

            // Candidate meeting points outside the joint bounding box of the three curves are
            // rejected below.
            BoundingBox bb = c1.GetBoundingBox(true);
            bb.Union(c2.GetBoundingBox(true));
            bb.Union(c3.GetBoundingBox(true));


            int size1 = t1.Item1.Count;
            int size2 = t2.Item1.Count;
            int size3 = t3.Item1.Count;

            double min = Double.MaxValue;
            int i1min = -1;
            int i2min = -1;
            int i3min = -1;



            for (int i1 = 0; i1 < size1; i1 = i1 + 1)
            {
                for (int i2 = 0; i2 < size2; i2 = i2 + 1)
                {
                    for (int i3 = 0; i3 < size3; i3 = i3 + 1)
                    {
                        Line l1 = t1.Item1[i1];
                        Line l2 = t2.Item1[i2];
                        Line l3 = t3.Item1[i3];



                        double a;
                        double b;
                        // LineLine treats the sample lines as infinite. d1 and d2 are the
                        // distances from each sample point to where the two normals meet, and c12
                        // is how much those distances differ.
                        Intersection.LineLine(l1, l2, out a, out b);
                        double d1 = l1.From.DistanceTo(l1.PointAt(a));
                        double d2 = l2.From.DistanceTo(l2.PointAt(b));
                        Double c12 = Math.Abs(d1 - d2);
                        Point3d pInter1 = l1.PointAt(a);


                        double dist = 0.0;

                        Intersection.LineLine(l1, l3, out a, out dist);
                        d1 = l1.From.DistanceTo(l1.PointAt(a));
                        Double d3 = l3.From.DistanceTo(l3.PointAt(dist));
                        double c13 = Math.Abs(d1 - d3);
                        Point3d pInter2 = l1.PointAt(a);

                        Intersection.LineLine(l2, l3, out b, out dist);
                        d2 = l2.From.DistanceTo(l2.PointAt(b));
                        d3 = l3.From.DistanceTo(l3.PointAt(dist));
                        double c23 = Math.Abs(d2 - d3);
                        Point3d pInter3 = l2.PointAt(b);


                        // The score is the total mismatch times the total distance, so a triple
                        // whose normals meet at equal distances wins, and nearer meeting points
                        // are preferred. d1, d2 and d3 here hold the values left by the last two
                        // intersections. Example: distances 5, 5 and 5 give mismatch 0 and score
                        // 0, the best possible.
                        double currentValue = (c12 + c13 + c23) * (d1 + d2 + d3);
                        if (currentValue < min)
                        {

                            if (bb.Contains(pInter1) && bb.Contains(pInter2) && bb.Contains(pInter3))
                            {
                                min = currentValue;
                                i1min = i1;
                                i2min = i2;
                                i3min = i3;
                            }
                        }
                    }

                }
            }
            // If no triple had all three meeting points inside the box, the indices stay -1 and
            // this indexing throws.
            return new Tuple<double, double, double>(t1.Item2[i1min], t2.Item2[i2min], t3.Item2[i3min]);

        }



        public static Tuple<List<Line>, List<double>> GetLinesParameters(Curve curve, int nDivisions, Plane plane)
        {
            // Returns sample lines and their curve parameters in step: an entry goes into both
            // lists only when the length parameter is found.
            List<Line> result = new List<Line>();
            List<double> resultParam = new List<double>();
            double t;
            double plenxgth = 0.0;
            for (int i = 0; i < nDivisions; i++)
            {
                // The fractions (i+1)/(n+1) skip both ends. Example: nDivisions 3 gives 0.25, 0.5
                // and 0.75 of the length.
                plenxgth = (i + 1.0) / (nDivisions + 1.0);
                if (curve.NormalizedLengthParameter(plenxgth, out t))
                {
                    // The tangent crossed with the plane normal gives an in-plane direction
                    // perpendicular to the curve. The line has length 1, and which side it points
                    // to depends on the curve's direction.
                    Vector3d perpandi = Vector3d.CrossProduct(curve.TangentAt(t), plane.ZAxis);
                    result.Add(new Line(curve.PointAt(t), perpandi, 1.0));
                    resultParam.Add(t);
                }
            }

            return new Tuple<List<Line>, List<double>>(result, resultParam);

        }



        /// <summary>
        ///  Take any 3d list of circles
        ///  project them on XY, organize them counter clock wise
        ///  and joins them in counter clock wise (but inside)
        /// TOOL used to create rubberbands with let us say screws and connectors (smaller than the other major circles)
        /// </summary>
        public static Curve[] RubberBandEvrolioLanlaria(List<Circle> arg_circles3d)
        {

            // Builds a band that follows the list order of the circles, with each link's shape
            // picked by LineOnCircle from the turns at its two end circles. The result is mapped
            // back like the other 3D entry points.
            Tuple<List<Circle>, Plane> mytuple = ProjectCirclesOnXYplane(arg_circles3d);
            List<Circle> circlesXY = mytuple.Item1;
            // SortedLinesFromCirclesXY builds one link per consecutive pair, last to first
            // included, and CurveFromLinesOnCircleXY joins the links with corner arcs.
            Curve[] resultXY = CurveFromLinesOnCircleXY(SortedLinesFromCirclesXY(circlesXY));

            Transform antitrans = Transform.PlaneToPlane(Plane.WorldXY, mytuple.Item2);
            Curve[] result3D = new Curve[resultXY.Length];
            for (int i = 0; i < resultXY.Length; i++)
            {
                Curve c = resultXY[i].DuplicateCurve();
                c.Transform(antitrans);
                result3D[i] = c;
            }
            return result3D;
        }

        public static List<LineOnCircle> SortedLinesFromCirclesXY(List<Circle> circles)
        {
            // create a list of 2D lines between circles

            List<LineOnCircle> lst_lines = new List<LineOnCircle>();

            //convex or concave?
            List<bool> lst_isConvex = new List<bool>();
            for (int i = 0; i < circles.Count; i++)
            {
                int i0 = i;
                int i1 = (i + 1) % (circles.Count);
                int i2 = (i + 2) % (circles.Count);
                Vector3d vec1 = circles[i1].Center - circles[i0].Center;
                Vector3d vec2 = circles[i2].Center - circles[i1].Center;
                // Flag i describes the turn at circle i+1, between the step i→i+1 and the step
                // i+1→i+2, measured about +Z. It is true when the signed angle exceeds π.
                if (Vector3d.VectorAngle(vec1, vec2, Vector3d.ZAxis) > Math.PI)
                {
                    lst_isConvex.Add(true);
                }
                else
                {
                    lst_isConvex.Add(false);
                }
            }


            for (int i = 0; i < circles.Count; i++)
            {
                int t1 = 0;
                // For link i, t1 is the turn at its start circle i (flag i-1, wrapping) and t2 is
                // the turn at its end circle i+1 (flag i).
                if (lst_isConvex[(i - 1 + circles.Count) % (circles.Count)])
                {
                    t1 = 1;
                }

                int t2 = 0;
                if (lst_isConvex[i])
                {
                    t2 = 1;
                }

                // Both turns are packed into 0..3 as 2·t1 + t2. Example: a turn flagged only at
                // the start circle gives 2, only at the end circle gives 1, and at both gives 3.
                int currentProfileType = t1 * 2 + t2;

                lst_lines.Add(new LineOnCircle(i, circles[i], (i + 1) % (circles.Count), circles[(i + 1) % (circles.Count)], currentProfileType));
            }

            return lst_lines;
        }

        public static Curve[] CurveFromLinesOnCircleXY(List<LineOnCircle> lst_lines)
        {
            // Joins the links' lines with arcs tangent to each incoming line, as the other band
            // routines do.
            List<Curve> resultCrv = new List<Curve>();

            for (int i = 0; i < lst_lines.Count; i++)
            {
                // Pairs with an invalid line are skipped, which can split the joined result into
                // several curves.
                if (lst_lines[i].line.IsValid && lst_lines[(i + 1) % lst_lines.Count].line.IsValid)
                {
                    Point3d end = lst_lines[i].line.To;
                    Vector3d tan = lst_lines[i].line.Direction;
                    Point3d start = lst_lines[(i + 1) % lst_lines.Count].line.From;

                    Arc arc = new Arc(end, tan, start);

                    resultCrv.Add(arc.ToNurbsCurve());

                    resultCrv.Add(lst_lines[i].line.ToNurbsCurve());
                }
            }

            return Curve.JoinCurves(resultCrv);
        }


        public static List<LineOnCircle> ConvexLinesFromCirclesXY(List<Circle> circles)
        {
            // create a list of 2D lines between circles
            List<LineOnCircle> lst_lines = new List<LineOnCircle>();

            // Hull circles in wrap order. Each consecutive pair, last to first included, becomes a
            // link with profile type 0.
            List<int> lst_indexOfExterior = GetIndexOfExteriorPointsXY(circles);

            for (int i = 0; i < lst_indexOfExterior.Count; i++)
            {
                int index1 = lst_indexOfExterior[i];
                int index2 = lst_indexOfExterior[(i + 1) % lst_indexOfExterior.Count];

                lst_lines.Add(new LineOnCircle(index1, circles[index1], index2, circles[index2],0));
            }

            return lst_lines;
        }

        public static Curve[] ConvexEnvelopFromCircles(List<Circle> arg_circles3d)
        {

            // Project the circles on the XY plane
            Tuple<List<Circle>, Plane> mytuple = ProjectCirclesOnXYplane(arg_circles3d);
            // Projects the circles, builds the XY envelope and maps it back, the same pipeline as
            // the other 3D entry points.
            List<Circle> circlesXY = mytuple.Item1;

            Curve[] resultXY = ConvexEnvelopFromCirclesXY(circlesXY);

            // Move back the curve in 3d
            Transform antitrans = Transform.PlaneToPlane(Plane.WorldXY, mytuple.Item2);
            Curve[] result3D = new Curve[resultXY.Length];
            for (int i = 0; i < resultXY.Length; i++)
            {
                Curve c = resultXY[i].DuplicateCurve();
                c.Transform(antitrans);
                result3D[i] = c;
            }
            return result3D;
        }

        public static Curve[] RubberBandFromCircles(List<Circle> arg_circles3d)
        {

            // Project the circles on the XY plane
            Tuple<List<Circle>, Plane> mytuple = ProjectCirclesOnXYplane(arg_circles3d);
            List<Circle> circlesXY = mytuple.Item1;

            // Uses the hull-driven band of RubberBandFromCirclesXY, which also threads the circles
            // lying between hull circles in list order.
            Curve[] resultXY = RubberBandFromCirclesXY(circlesXY);

            // Move back the curve in 3d
            Transform antitrans = Transform.PlaneToPlane(Plane.WorldXY, mytuple.Item2);
            Curve[] result3D = new Curve[resultXY.Length];
            for (int i = 0; i < resultXY.Length; i++)
            {
                Curve c = resultXY[i].DuplicateCurve();
                c.Transform(antitrans);
                result3D[i] = c;
            }
            return result3D;
        }

        public static Curve[] RubberBandOfSortedCircles(List<Circle> arg_circles3d)
        {

            // Project the circles on the XY plane
            Tuple<List<Circle>, Plane> mytuple = ProjectCirclesOnXYplane(arg_circles3d);
            List<Circle> circlesXY = mytuple.Item1;

            Curve[] resultXY = RubberBandOfSortedCirclesXY(circlesXY);
            // The XY routine returns null when the envelope is not a single curve; that becomes an
            // empty array here.
            if (resultXY == null)
                return new Curve[0];

            // Move back the curve in 3d
            Transform antitrans = Transform.PlaneToPlane(Plane.WorldXY, mytuple.Item2);
            Curve[] result3D = new Curve[resultXY.Length];
            for (int i = 0; i < resultXY.Length; i++)
            {
                Curve c = resultXY[i].DuplicateCurve();
                c.Transform(antitrans);
                result3D[i] = c;
            }
            return result3D;
        }

        public static Tuple<List<Circle>,Plane> ProjectCirclesOnXYplane(List<Circle> arg_circles)
        {
            if(arg_circles == null || arg_circles.Count < 1){
                throw(new ArgumentException("At least one circle is needed"));
            }
            Plane arg_plane = Plane.Unset;
            // With one or two circles no plane is fitted through the centres, so the first
            // circle's plane is used.
            if (arg_circles.Count < 3)
            {
                Circle c = arg_circles[0];
                arg_plane = c.Plane;
            }
            else
            {
                // fit the plane to the list of circles
                List<Point3d> arg_points = new List<Point3d>();

                foreach (Circle circle in arg_circles)
                {
                    arg_points.Add(circle.Center);
                }

                // Least-squares plane through all centres. Its orientation decides which normals
                // count as +Z after projection.
                Plane.FitPlaneToPoints(arg_points, out arg_plane);

            }
            List<Circle> new_arg_circles = new List<Circle>();
            // trans maps the chosen plane onto WorldXY; the returned plane lets callers build the
            // inverse map.
            Transform trans = Transform.PlaneToPlane(arg_plane, Plane.WorldXY);
            foreach (Circle circle in arg_circles)
            {
                Point3d pt = circle.Center;
                pt.Transform(trans);
                Vector3d normal = circle.Normal;
                normal.Transform(trans);
                // Only centre, radius and the side of the normal survive. The result circles lie
                // in WorldXY with a +Z or -Z normal, so the orientation-sign helpers see it.
                Plane circlePlane = new Plane(pt, normal.Z < 0 ? -Vector3d.ZAxis : Vector3d.ZAxis);
                new_arg_circles.Add(new Circle(circlePlane, circle.Radius));
            }

            return new Tuple<List<Circle>, Plane>(new_arg_circles, arg_plane);

        }

        /// <summary>
        /// Function very similar to ConvexEnvelopFromCircles()
        /// RubberBands circles (to list of closed polygones)
        /// This rubberband is a closed polygone that may contain some circles (just more compact governing rule)
        /// This function works only with sorted circles e.g If you have a ring of circles the order need to go around the ring
        /// </summary>
        public static Curve[] RubberBandOfSortedCirclesXY(List<Circle> circles)
        {

            // Sorts the circles by where their centres fall along the convex envelope, then builds
            // the hull-driven band in that order. Only a single envelope curve is used; any other
            // outcome returns null.
            var convexEnvelop = ConvexEnvelopFromCirclesXY(circles);

            if (convexEnvelop != null && convexEnvelop.Length == 1)
            {

                double[] distances = new double[circles.Count];
                int[] sortedCircleIndex = new int[circles.Count];


                Curve arg_convexEnvelop = convexEnvelop[0];

                for (int i = 0; i < circles.Count; i++)
                {
                    double t;
                    // The closest-point parameter on the envelope is the sort key.
                    arg_convexEnvelop.ClosestPoint(circles[i].Center, out t);
                    distances[i] = t;
                    sortedCircleIndex[i] = i;
                }


                // Sorts keys and indices together; circles with equal parameters have no defined
                // order.
                Array.Sort(distances, sortedCircleIndex);

                List<Circle> SortedCirclesOnConvexEnvelope = new List<Circle>();

                foreach (int i in sortedCircleIndex)
                {
                    SortedCirclesOnConvexEnvelope.Add(circles[i]);
                }

                // use function perpendicular link from sorted circles
                return RubberBandFromCirclesXY(SortedCirclesOnConvexEnvelope);

            }

            return null;


        }

        public static List<int> GetIndexOfExteriorPointsXY(List<Circle> circles)
        {
            // rough method howto find external points
            int index = -1;
            // Starts from the circle reaching farthest in +X (centre X plus radius); on ties the
            // first index wins. An empty list leaves index -1 and returns just {-1}.
            double max = double.MinValue;
            for (int i = 0; i < circles.Count; i++)
            {
                Circle circle = circles[i];
                if ((circle.Center.X + circle.Radius) > max)
                {
                    max = circle.Center.X + circle.Radius;
                    index = i;
                }
            }

            // create list containing the index of the most external of the circle
            List<int> lst_indexOfExterior = new List<int> { index };

            int count = 0;
            int indexNext = -1;
            // Gift-wrapping around the circles. The reference direction starts at +Y, the
            // direction of travel at the rightmost point of a counterclockwise loop.
            Vector3d vec_ref = Vector3d.YAxis;
            int idref = index;
            // loop to gather all external points
            while ((indexNext != index) && count < 1000)
            {
                //signed angle for each other circle will define identify the next external point
                indexNext = -1;
                double minAngle = Double.MaxValue;
                Vector3d temp_vec = Vector3d.Unset;
                for (int i = 0; i < circles.Count; i++)
                {
                    if (i != idref)
                    {
                        // The exterior tangent from the current hull circle to each other circle
                        // gives a direction. The circle needing the least turn from the previous
                        // direction, measured about +Z, becomes the next hull circle.
                        Vector3d vec_current = GetExteriorFirstLine(circles[idref],circles[i]).Direction;

                        double signed = Vector3d.VectorAngle(vec_ref, vec_current, Vector3d.ZAxis);
                        if (signed < minAngle)
                        {
                            minAngle = signed;
                            indexNext = i;
                            temp_vec = vec_current;
                        }
                    }
                }

                // The walk ends on returning to the start, which is not added again; the 1000-step
                // cap bounds it if it never comes back.
                if (indexNext != index)
                {
                    lst_indexOfExterior.Add(indexNext);
                }
                idref = indexNext;
                vec_ref = temp_vec;
                count++;

            }

            return lst_indexOfExterior;
        }



        public static Curve[] RubberBandFromCirclesXY(List<Circle> arg_circlesXY)
        {

            List<Curve> resultCrv = new List<Curve>();

            // Hull order drives the band, and circles off the hull are threaded between hull
            // neighbours in list order.
            List<int> lst_indexOfExterior = GetIndexOfExteriorPointsXY(arg_circlesXY);

            // for each pair of circles, computes a line tangent to both circles
            Line[] lst_lines = new Line[arg_circlesXY.Count];

            // lst_lines is indexed by circle, not by hull position: slot k holds the segment
            // leaving circle k. Slots never filled stay default lines with both ends at the
            // origin, which are invalid and skipped when joining.
            for (int i = 0; i < lst_indexOfExterior.Count; i++)
            {
                int index1 = lst_indexOfExterior[i];
                int index2 = lst_indexOfExterior[(i + 1) % lst_indexOfExterior.Count];

                // True when the two hull circles are neighbours in the list. The first test
                // accepts an index difference of 0 or 1, the second n-1 or n, which covers the
                // last-to-first pair. Such pairs get the plain exterior tangent.
                if (Math.Abs((Math.Abs(index1 - index2) - 1 + 0.2)) < 1 ||
                    Math.Abs((Math.Abs(index1 - index2) - arg_circlesXY.Count) + 0.2) < 1) // case consecutif case 1:2 or last and 1st
                {
                    lst_lines[index1] = GetExteriorFirstLine(arg_circlesXY[index1], arg_circlesXY[index2]);
                }
                else //not consecutives so in pairing order alternate FIRST / SECOND
                {
                    // When index2 comes earlier in the list, n is added so that the walk from
                    // index1 to mod_index2-1 runs forward through the list and wraps; each j is
                    // taken modulo n.
                    int mod_index2 = index2;
                    if (index2 < index1)
                    {
                        mod_index2 = index2 + arg_circlesXY.Count;
                    }

                    // The in-between links alternate InteriorFirst and InteriorSecond, so the band
                    // crosses over at each inner circle. With an odd number of links the last one
                    // would be an InteriorFirst, and ExteriorFirst replaces it. Example with 5
                    // circles and hull neighbours 0 and 3: 0→1 InteriorFirst, 1→2 InteriorSecond,
                    // 2→3 ExteriorFirst. Neighbours 0 and 2 give InteriorFirst, then
                    // InteriorSecond.
                    int remainder = (mod_index2 - index1) % 2;
                    bool flagLast = false;
                    if (remainder == 1) //from first to last one hase to be Interior ( or exterior if needed)
                    {
                        flagLast = true;
                    }

                    bool flag0 = true;
                    for (int j = index1; j < mod_index2; j++)
                    {
                        if (flag0)
                        {
                            if (flagLast && j == mod_index2 - 1)
                            {
                                lst_lines[j % arg_circlesXY.Count] =
                                        GetExteriorFirstLine(arg_circlesXY[j % arg_circlesXY.Count],
                                                            arg_circlesXY[(j + 1) % arg_circlesXY.Count]);
                            }
                            else
                            {
                                lst_lines[j % arg_circlesXY.Count] =
                                        GetInteriorFirstLine(arg_circlesXY[j % arg_circlesXY.Count],
                                                            arg_circlesXY[(j + 1) % arg_circlesXY.Count]);
                            }
                        }
                        else
                        {
                            lst_lines[j % arg_circlesXY.Count] =
                                    GetInteriorSecondLine(arg_circlesXY[j % arg_circlesXY.Count],
                                                        arg_circlesXY[(j + 1) % arg_circlesXY.Count]);

                        }
                        flag0 = !flag0;
                    }
                }
            }



            List<Arc> arcs = new List<Arc>();

            for (int i = 0; i < lst_lines.Length; i++)
            {
                if (lst_lines[i].IsValid && lst_lines[(i + 1) % lst_lines.Length].IsValid)
                {
                    Point3d end = lst_lines[i].To;
                    Vector3d tan = lst_lines[i].Direction;
                    Point3d start = lst_lines[(i + 1) % lst_lines.Length].From;

                    Arc arc = new Arc(end, tan, start);

                    arcs.Add(arc);
                    resultCrv.Add(arc.ToNurbsCurve());

                    resultCrv.Add(lst_lines[i].ToNurbsCurve());
                }
            }

            return Curve.JoinCurves(resultCrv);

        }

        public static Curve[] ConvexEnvelopFromCirclesXY(List<Circle> arg_lst_circlesXY)
        {

            List<Curve> resultCrv = new List<Curve>();

            // Only hull circles are used. Consecutive hull circles, last to first included, are
            // linked by ExteriorFirst tangents, and each corner becomes an arc on its hull circle.
            List<int> lst_indexOfExterior = GetIndexOfExteriorPointsXY(arg_lst_circlesXY);


            // for each pair of circles, computes a line tangent to both circles
            Line[] lst_lines = new Line[lst_indexOfExterior.Count];
            for (int i = 0; i < lst_indexOfExterior.Count; i++)
            {
                int index1 = lst_indexOfExterior[i];
                int index2 = lst_indexOfExterior[(i + 1) % lst_indexOfExterior.Count];

                lst_lines[i] = GetExteriorFirstLine(arg_lst_circlesXY[index1], arg_lst_circlesXY[index2]);
            }


            List<Arc> arcs = new List<Arc>();

            for (int i = 0; i < lst_lines.Length; i++)
            {
                if (lst_lines[i].IsValid && lst_lines[(i + 1) % lst_lines.Length].IsValid)
                {
                    Point3d end = lst_lines[i].To;
                    Vector3d tan = lst_lines[i].Direction;
                    Point3d start = lst_lines[(i + 1) % lst_lines.Length].From;

                    Arc arc = new Arc(end, tan, start);

                    arcs.Add(arc);
                    resultCrv.Add(arc.ToNurbsCurve());

                    resultCrv.Add(lst_lines[i].ToNurbsCurve());
                }
            }

            return Curve.JoinCurves(resultCrv);

        }

        public static Line GetInteriorFirstLine(Circle c1, Circle c2)
        {
            double r1 = c1.Radius;
            double r2 = c2.Radius;

            double d = c1.Center.DistanceTo(c2.Center);

            // Crossing tangent. angle is the angle at c1's centre between the centre line and the
            // radius to the touch point, with cos(angle) = (r1 + r2)/d. Example: r1 = r2 = 1 and d
            // = 4 give 60°. Overlapping circles (d < r1 + r2) make Acos return NaN, so the line
            // has NaN ends and is not valid.
            double angle = Math.Acos((r1 + r2) / d);

            Vector3d vec = c2.Center - c1.Center;

            Vector3d a1 = vec;
            // Rotating by -angle about +Z puts the touch point on c1 to the right of the c1→c2
            // direction. The same rotation of the reversed vector at c2 lands to the left of that
            // direction, so the line crosses between the centres.
            a1.Rotate(-angle, Vector3d.ZAxis);
            a1.Unitize();

            Point3d pt1 = c1.Center + (a1 * r1);

            Vector3d a2 = vec;
            a2.Reverse();
            a2.Rotate(-angle, Vector3d.ZAxis);
            a2.Unitize();

            Point3d pt2 = c2.Center + (a2 * r2);

            return new Line(pt1, pt2);
        }

        public static Line GetInteriorSecondLine(Circle c1, Circle c2)
        {
            double r1 = c1.Radius;
            double r2 = c2.Radius;

            double d = c1.Center.DistanceTo(c2.Center);

            // Mirror of GetInteriorFirstLine: the rotation is +angle at both ends, so the touch
            // point on c1 is left of c1→c2 and the one on c2 is right of it. Overlapping circles
            // give NaN ends in the same way.
            double angle = Math.Acos((r1 + r2) / d);

            Vector3d vec = c2.Center - c1.Center;

            Vector3d a1 = vec;
            a1.Rotate(angle, Vector3d.ZAxis);
            a1.Unitize();

            Point3d pt1 = c1.Center + (a1 * r1);

            Vector3d a2 = vec;
            a2.Reverse();
            a2.Rotate(angle, Vector3d.ZAxis);
            a2.Unitize();

            Point3d pt2 = c2.Center + (a2 * r2);

            return new Line(pt1, pt2);

        }

        public static Line GetExteriorSecondLine(Circle c1, Circle c2)
        {
            double r1 = c1.Radius;
            double r2 = c2.Radius;

            double R = Math.Max(r1, r2);
            double r = Math.Min(r1, r2);

            double d = c1.Center.DistanceTo(c2.Center);

            double k = (r1 - r2);

            double h = Math.Sqrt(d * d - k * k);

            double m = Math.Sqrt(h * h + r * r);

            // The law of cosines in the triangle formed by the larger centre, the smaller centre
            // and the larger circle's touch point reduces to cos(angle) = (R - r)/d. Flipping to π
            // - angle when r1 < r2 makes angle = acos((r1 - r2)/d) in both cases. Example: r1 = 3,
            // r2 = 1 and d = 4 give 60°; equal radii give 90°. If d < |r1 - r2|, the square root
            // is NaN.
            double angle = Math.Acos((R * R + d * d - m * m) / (2 * R * d));
            if (r1 < r2)
            {
                angle = Math.PI - angle;
            }

            Vector3d vec = c2.Center - c1.Center;

            Vector3d a1 = vec;
            a1.Rotate(angle, Vector3d.ZAxis);
            a1.Unitize();

            Point3d pt1 = c1.Center + (a1 * r1);

            Vector3d a2 = vec;
            a2.Reverse();
            // Rotating the reversed vector by angle - π equals rotating the original by angle, so
            // both touch points get the same radius direction, as an outer tangent needs. With
            // +angle both points lie left of c1→c2.
            a2.Rotate(angle - Math.PI, Vector3d.ZAxis);
            a2.Unitize();

            Point3d pt2 = c2.Center + (a2 * r2);

            return new Line(pt1, pt2);
        }

        public static Line GetExteriorFirstLine(Circle c1, Circle c2)
        {
            double r1 = c1.Radius;
            double r2 = c2.Radius;

            double R = Math.Max(r1, r2);
            double r = Math.Min(r1, r2);

            double d = c1.Center.DistanceTo(c2.Center);

            // Same construction as GetExteriorSecondLine; the absolute value changes nothing
            // because k is squared.
            double k = Math.Abs(r1 - r2);

            double h = Math.Sqrt(d * d - k * k);

            double m = Math.Sqrt(h * h + r * r);

            double angle = Math.Acos((R * R + d * d - m * m) / (2 * R * d));
            if (r1 < r2)
            {
                angle = Math.PI - angle;
            }

            Vector3d vec = c2.Center - c1.Center;

            Vector3d a1 = vec;
            a1.Rotate(-angle, Vector3d.ZAxis);
            a1.Unitize();

            Point3d pt1 = c1.Center + (a1 * r1);

            Vector3d a2 = vec;
            a2.Reverse();
            // Rotating the reversed vector by π - angle equals rotating the original by -angle, so
            // both touch points lie right of c1→c2. A path along this line keeps both circles on
            // its left, the direction the hull walk and the envelope use.
            a2.Rotate(Math.PI - angle, Vector3d.ZAxis);
            a2.Unitize();

            Point3d pt2 = c2.Center + (a2 * r2);

            return new Line(pt1, pt2);
        }

        public static double Area(List<Circle> circles, List<int> lst_indexOfExterior)
        {
            // Shoelace sum over the centres in the given order, ignoring radii; it is positive for
            // counterclockwise order in XY. Example: centres (0,0), (1,0) and (0,1) give 0.5.
            double sum = 0.0;
            for (int i = 0; i < lst_indexOfExterior.Count; i++)
            {
                Vector3d vec1 = circles[lst_indexOfExterior[i]].Center - Point3d.Origin;
                Vector3d vec2 = circles[lst_indexOfExterior[(i + 1) % lst_indexOfExterior.Count]].Center - Point3d.Origin;

                Vector3d cp = Vector3d.CrossProduct(vec1, vec2);
                sum = sum + ((cp.Z) / 2.0);
            }
            return sum;
        }

        /// <summary>
        /// Places circles with the given radiuses one after another along a planar curve, each touching the previous one
        /// Returns no circle if the curve is not planar
        /// </summary>
        public static List<Circle> StringOfPearlsPlanarCurve(Curve curve, List<double> radiuses, double tolerance)
        {
            Plane plane = Plane.Unset;
            List<Circle> circles = new List<Circle>();
            // A non-planar curve returns an empty list.
            if (curve.TryGetPlane(out plane, tolerance))
            {
                // The first centre is the first crossing at distance radiuses[0] from the start
                // point, so that circle passes through the start. Each later centre lies
                // radiuses[i-1] + radiuses[i] from the previous one, measured in a straight line,
                // and placement stops at the first radius with no further crossing.
                var point = CurveCircleIntersection(curve, plane, curve.PointAtStart, radiuses[0], tolerance);
                circles.Add(new Circle(plane, point, radiuses[0]));
                for (int i = 1; i < radiuses.Count; i++)
                {
                    var radius = radiuses[i - 1] + radiuses[i];
                    var p2 = CurveCircleIntersection(curve, plane, point, radius, tolerance);
                    if (p2 == Point3d.Unset)
                        break;
                    else
                    {
                        point = p2;
                        circles.Add(new Circle(plane, point, radiuses[i]));
                    }
                }
            }
            return circles;
        }

        public static Point3d CurveCircleIntersection(Curve curve, Plane plane, Point3d point, double radius, double tolerance)
        {
            // The same tolerance is used for intersections and for overlaps.
            var overlapingTolerance = tolerance;
            Point3d sp = Point3d.Unset;
            var t = double.NaN;
            // t is the curve parameter closest to the search point; only crossings beyond it
            // count.
            curve.ClosestPoint(point, out t);
            if (t != double.NaN)
            {
                var circle = new Circle(plane, point, radius);
                var intersections = Intersection.CurveCurve(curve, new ArcCurve(circle), tolerance, overlapingTolerance);

                //get next intersection with larger curve parameter
                var minT = double.NaN;
                // Keeps the crossing with the smallest curve parameter above t, which is the next
                // one going forward along the curve. Example: t = 2 with crossings at 1, 3.5 and 5
                // returns the point at 3.5. There is no wrap past a closed curve's seam, and with
                // no such crossing Point3d.Unset is returned.
                foreach (var ev in intersections)
                {
                    if (ev.ParameterA > t)
                    {
                        if (double.IsNaN(minT))
                        {
                            minT = ev.ParameterA;
                            sp = ev.PointA;
                        }
                        else if (ev.ParameterA < minT)
                        {
                            minT = ev.ParameterA;
                            sp = ev.PointA;
                        }

                    }
                }
            }
            return sp;
        }

        public static void StringOfPearlsFromImage(Curve curve, Mesh mesh, double radiusBlack, double radiusWhite, double power,
                                                    double tolerance, int maxNumberPoints,
                                                out List<Point3d> lst_points, out List<double> lst_radiuses, out List<System.Drawing.Color> lst_colours)
        {
            lst_points = new List<Point3d>();
            lst_radiuses = new List<double>();
            lst_colours = new List<System.Drawing.Color>();

            // Pearl sizes come from the mesh colour under each point. The out lists always exist,
            // even if the walk stops at the first step.
            Point3d nextPoint = curve.PointAtStart;
            lst_points.Add(nextPoint);

            System.Drawing.Color currentColour = System.Drawing.Color.White;

            double nextRadius = GetRadius(mesh, nextPoint, radiusBlack, radiusWhite, power, out currentColour);
            double currentRadius = nextRadius;
            lst_radiuses.Add(currentRadius);
            lst_colours.Add(currentColour);

            // maxNumberPoints counts the start point too.
            for (int i = 1; i < maxNumberPoints; i++)
            {
                // The step length is the sum of the two tracked radii; this overload draws the
                // search circle in WorldXY.
                Point3d nextNextPoint = CurveCircleIntersection(curve, nextPoint, nextRadius + currentRadius, tolerance);
                if (nextNextPoint == Point3d.Unset)
                {
                    break;
                }

                nextPoint = nextNextPoint;

                lst_points.Add(nextPoint);
                // Trace: the start radius g0 fills both tracked radii. Step 1 uses 2·g0, records
                // g0 and samples g1 at the new point. Step 2 uses g0 + g1 and records g1. So from
                // index 1 on, each recorded radius was sampled at the previous point, while each
                // colour belongs to its own point.
                lst_radiuses.Add(currentRadius);

                double nextNextRadius = GetRadius(mesh, nextPoint, radiusBlack, radiusWhite, power, out currentColour);

                lst_colours.Add(currentColour);

                //updating for next step
                nextRadius = currentRadius;
                currentRadius = nextNextRadius;
            }

        }

        public static double GetRadius(Mesh mesh, Point3d point, double radiusBlack, double radiusWhite, double power,
                                            out System.Drawing.Color color)
        {
            // The search distance is 500 times the larger radius; if no mesh point lies that
            // close, the larger radius and white are returned.
            double radius = Math.Max(radiusBlack, radiusWhite);
            MeshPoint mp = mesh.ClosestMeshPoint(point, radius * 500);

            color = System.Drawing.Color.White;
            if (mp != null)
            {
                // ColorAt gives the mesh colour at the found point.
                color = mesh.ColorAt(mp);
                double brightness = color.GetBrightness();
                // Brightness, from 0 for black to 1 for white, is raised to power and blends
                // between the two radii. Example: black 1, white 3, brightness 0.25 and power 2
                // give 1 + 2·0.0625 = 1.125; power 1 blends linearly.
                radius = (radiusWhite - radiusBlack) * Math.Pow(brightness, power) + radiusBlack;
            }
            return radius;
        }

        public static Point3d CurveCircleIntersection(Curve curve, Point3d point, double radius, double tolerance)
        {
            var overlapingTolerance = tolerance;
            Point3d sp = Point3d.Unset;
            var t = double.NaN;
            curve.ClosestPoint(point, out t);
            if (t != double.NaN)
            {
                // Same search as the plane overload, but the circle lies in WorldXY, so distances
                // are measured in that plane.
                var circle = new Circle(Plane.WorldXY, point, radius);
                var intersections = Intersection.CurveCurve(curve, new ArcCurve(circle), tolerance, overlapingTolerance);

                //get next intersection with larger curve parameter
                var minT = double.NaN;
                foreach (var ev in intersections)
                {
                    if (ev.ParameterA > t)
                    {
                        if (double.IsNaN(minT))
                        {
                            minT = ev.ParameterA;
                            sp = ev.PointA;
                        }
                        else if (ev.ParameterA < minT)
                        {
                            minT = ev.ParameterA;
                            sp = ev.PointA;
                        }

                    }
                }
            }
            return sp;
        }
    }
}
