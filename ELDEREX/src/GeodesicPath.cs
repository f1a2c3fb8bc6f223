/*
 * Traces straight paths across a triangulated copy of a Rhino mesh and uses them to search for
 * geodesic curves between two points. GeodesicPoints does the tracing: MoveFirstPoint leaves the
 * start point through its face, and Move then cuts each next face with the plane stored on the
 * current Trajectory and steps to the farthest edge crossing. Tracing stops when no face is left,
 * after NumberOfSegments steps, or once MaximumDistance has been walked. GeodesicsFromPointToPoint
 * brackets sign changes of a signed miss distance over a fan of start directions, while
 * GeodesicToPointNaiveApproach narrows a fan around the closest miss.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;

namespace ELDEREX
{
    public class GeodesicPath
    {
        /// <summary>
        /// Private working copy built in the constructor. Every search and trace reads it, so the
        /// edge, vertex and face indices inside MeshPoints refer to this copy and not to the
        /// caller's mesh.
        /// </summary>
        Mesh mesh;
        /// <summary>
        /// When true, each Trajectory takes its cutting-plane normal from mesh.NormalAt, which
        /// interpolates vertex normals, instead of from face normals.
        /// </summary>
        public bool UseSmoothMesh;

        /// <summary>
        /// Number of sampled directions per fan. Both searches divide by NumberOfDivisions - 1, so
        /// it needs to be at least 2. With the default of 11 over a full turn, samples are 36
        /// degrees apart.
        /// </summary>
        public int NumberOfDivisions;
        /// <summary>
        /// Full angular width of the first fan in GeodesicToPointNaiveApproach; each later round
        /// halves it. GeodesicsFromPointToPoint does not read it and always spans -PI to PI.
        /// </summary>
        public double AngleFanWidth;
        /// <summary>
        /// Cap on refinement rounds: per bracket in GeodesicsFromPointToPoint, and per fan
        /// narrowing in GeodesicToPointNaiveApproach.
        /// </summary>
        public int NumberOfIterations;
        /// <summary>
        /// Distance to the target below which a path counts as reaching it. MoveFirstPoint also
        /// uses ten times this value as its probe step from a start vertex.
        /// </summary>
        public double Precision;

        /// <summary>
        /// Tracing stops once the summed segment length reaches this value. The step that crosses
        /// it is kept, so a path can run slightly past it.
        /// </summary>
        public double MaximumDistance;
        public int NumberOfSegments;

        /// <summary>
        /// Selects plain bisection of the bracketing angles instead of interpolating by the signed
        /// distances.
        /// </summary>
        public bool UseAngleMiddle;

        /// <summary>
        /// Tolerance on edge-line parameters, so that intersections landing just past an edge end
        /// still count and are then clamped onto the edge.
        /// </summary>
        double epsilon;

        /// <summary>
        /// When false, a path that finds no next face continues along the boundary toward the
        /// vertex most in line with its direction.
        /// </summary>
        public bool StopOnNakedEdge;
        public GeodesicPath(Mesh _mesh, bool _smoothMesh)
        {
            mesh = _mesh.DuplicateMesh();
            // Quads are split because the intersection code reads only corners A, B and C.
            // Welding, merging identical vertices and compacting give shared topology edges, which
            // Trajectory.GetFaces needs in order to find the face across an edge.
            mesh.Faces.ConvertQuadsToTriangles();
            mesh.Weld(0);
            mesh.Vertices.CombineIdentical(true, true);
            // Face normals feed Trajectory's plane when UseSmoothMesh is false; vertex normals
            // feed NormalAt, which is used for start normals and for smooth planes.
            mesh.FaceNormals.ComputeFaceNormals();
            mesh.Normals.ComputeNormals();
            mesh.UnifyNormals();
            mesh.Compact();
            UseSmoothMesh = _smoothMesh;
            NumberOfDivisions = 11;
            AngleFanWidth = Math.PI;
            NumberOfIterations = 10;
            Precision = 0.001;

            MaximumDistance = 100;
            NumberOfSegments = 10000;
            UseAngleMiddle = false;
            StopOnNakedEdge = true;

            epsilon = 0.000001;
        }

        /// <summary>
        /// Returns each traced path that ends within Precision of point2, cut at its point closest
        /// to point2. The list may be empty, and its order is not fixed because it is filled from a
        /// parallel loop.
        /// </summary>
        public List<Curve> GeodesicsFromPointToPoint(Point3d point1, Point3d point2)
        {
            MeshPoint pointFrom = mesh.ClosestMeshPoint(point1, double.MaxValue);
            Vector3d normal = mesh.NormalAt(pointFrom);

            MeshPoint pointTo  = mesh.ClosestMeshPoint(point2, double.MaxValue);
            Vector3d normalPointTo = mesh.NormalAt(pointTo);
            
            Vector3d approxDirection = pointTo.Point - pointFrom.Point;
            // Projects the chord onto the tangent plane at the start: (n x d) x n keeps only the
            // part of d perpendicular to the normal n.
            approxDirection = Vector3d.CrossProduct(Vector3d.CrossProduct(normal, approxDirection), normal);
            approxDirection.Unitize();

            // A length under 0.9 means Unitize could not normalise the vector, as when the chord
            // is parallel to the normal or the points coincide. A direction perpendicular to the
            // target normal is used instead, with the Z axis taking over when that normal is
            // parallel to X.
            if (approxDirection.Length < 0.9)
            {
                Vector3d testDirection = Vector3d.CrossProduct(normalPointTo, Vector3d.XAxis);
                if (testDirection.Length == 0)testDirection = Vector3d.CrossProduct(normalPointTo, Vector3d.ZAxis);
                approxDirection = testDirection;
                approxDirection.Unitize();
            }
             

            double min = -Math.PI;
            double max = Math.PI;

            double[] tab_angles = new double[NumberOfDivisions];
            double[] tab_distances = new double[NumberOfDivisions];

            // Start directions are spread evenly from -PI to PI about the start normal. With 11
            // divisions, i = 5 gives angle 0, which is the projected chord itself. Each iteration
            // writes only its own slot i.
            Parallel.For(0, NumberOfDivisions, (i) =>
            {
                double angle = min + (double)(i) / (NumberOfDivisions - 1) * (max - min);
                Vector3d dir = approxDirection;
                dir.Rotate(angle, normal);
                Curve crv = GeodesicCurve(point1, dir);
                double param;
                if (crv.ClosestPoint(pointTo.Point, out param))
                {
                    Point3d pointOnGeodesic = crv.PointAt(param);
                    double distance = pointOnGeodesic.DistanceTo(pointTo.Point);
                    Vector3d tangent = crv.TangentAt(param);
                    Vector3d binormal = pointOnGeodesic - pointTo.Point;
                    // The sign of (tangent x offset) . targetNormal shows which side of the target
                    // the curve passes on. Making the distance signed means a sign change between
                    // neighbouring angles brackets a curve through the target.
                    double testNormal = Vector3d.CrossProduct(tangent, binormal) * normalPointTo;
                    if (testNormal < 0)
                        testNormal = -1;
                    else
                        testNormal = 1;
                    distance *= testNormal;
                    tab_angles[i] = angle;
                    tab_distances[i] = distance;
                }
                else
                {
                    // NaN marks a sample with no closest point, so it is dropped below.
                    tab_angles[i] = double.NaN;
                    tab_distances[i] = double.NaN;
                }
            });

            List<double> distances = new List<double>();
            List<double> angles = new List<double>();
            // Keeps the surviving samples in angle order, so neighbours in these lists are
            // neighbouring angles.
            for(int i = 0; i < tab_angles.Length;i++)
            {
                if(!double.IsNaN(tab_angles[i]))
                {
                    distances.Add(tab_distances[i]);
                    angles.Add(tab_angles[i]);
                }
            }

            ConcurrentBag<Curve> paths = new ConcurrentBag<Curve>();

            // Each neighbouring pair is tested in parallel. Parallel.For runs nothing when fewer
            // than two samples survived.
            Parallel.For(0, angles.Count - 1, (i) =>
            {
                // A negative product means the two signed distances differ in sign, so a crossing
                // lies between the angles. A sample at exactly zero forms no bracket here.
                if (distances[i] * distances[i + 1] < 0)
                {
                    double distFrom = distances[i];
                    double distTo = distances[i + 1];
                    double angleFrom = angles[i];
                    double angleTo = angles[i + 1];
                    double angle;
                    double dist = 0;
                   
                    int cpt = 0;
                    do
                    {
                        if (UseAngleMiddle)
                            angle = (angleFrom + angleTo) / 2;
                        else
                        {
                                // Regula falsi step. For example, distFrom = -2 and distTo = 3
                                // give ratio 2/5 = 0.4, so the new angle lies 40% of the way from
                                // angleFrom to angleTo. The clamp keeps the angle inside the
                                // bracket.
                                double ratio = Math.Abs(distFrom / (distTo - distFrom));
                                ratio = Math.Max(0, Math.Min (ratio, 1));
                                angle = (angleTo - angleFrom) * ratio + angleFrom;
                        }
                        Vector3d dir = approxDirection;
                        dir.Rotate(angle, normal);
                        Curve crv = GeodesicCurve(pointFrom.Point, dir);

                        double param;
                        if (crv.ClosestPoint(pointTo.Point, out param))
                        {
                            Point3d pointOnGeodesic = crv.PointAt(param);
                            dist = pointOnGeodesic.DistanceTo(pointTo.Point);
                            Vector3d tangent = crv.TangentAt(param);
                            Vector3d binormal = pointOnGeodesic - pointTo.Point;
                            double testNormal = Vector3d.CrossProduct(tangent, binormal) * normalPointTo;
                            if (testNormal < 0)
                                testNormal = -1;
                            else
                                testNormal = 1;
                            dist *= testNormal;

                            // A hit is cut at its closest parameter and the part from the start is
                            // kept. The loop condition then ends this bracket.
                            if (Math.Abs(dist) < Precision)
                            {
                                Curve[] split = crv.Split(param);
                                if (split != null && split.Length > 0)
                                    paths.Add(split[0]);
                            }
                            else if (dist * distFrom < 0)
                            {
                                // The new sample's sign is opposite to distFrom, so it replaces
                                // the To end; otherwise it replaces the From end. Either way, a
                                // sign change stays between the two ends.
                                angleTo = angle;
                                distTo = dist;
                            }
                            else
                            {
                                angleFrom = angle;
                                distFrom = dist;
                            }
                        }
                        // When ClosestPoint fails, dist keeps its previous value. Before any
                        // success that value is 0, which also ends the loop.
                        cpt++;
                    }while (Math.Abs(dist) > Precision && cpt < NumberOfIterations);
                    
                }
            });
            return paths.ToList(); ;
        }

        /// <summary>
        /// Returns the naive best path from its start up to its point closest to point2. Returns
        /// null when fewer than two points were traced or the split yields nothing.
        /// </summary>
        public Curve GeodesicPointToPointNaive(Point3d point1, Point3d point2)
        {
            List<Point3d> path = GeodesicToPointNaiveApproach(point1, point2);
            if (path != null && path.Count > 1)
            {
                PolylineCurve polyline = new PolylineCurve(path);
                double value;
                if (polyline.ClosestPoint(point2, out value))
                {
                    Curve[] split = polyline.Split(value);
                    if (split != null && split.Length > 0)
                        return split[0];
                }
            }
            return null;
        } 

        //Bissect direction to arrive on the second point
        public List<Point3d> GeodesicToPointNaiveApproach(Point3d point1, Point3d point2)
        {
            MeshPoint meshPt1 = mesh.ClosestMeshPoint(point1, double.MaxValue);
            Vector3d normal = mesh.NormalAt(meshPt1);

            Vector3d approxDirection = mesh.ClosestMeshPoint(point2, double.MaxValue).Point - meshPt1.Point;
            approxDirection = Vector3d.CrossProduct(Vector3d.CrossProduct(normal, approxDirection), normal);
            approxDirection.Unitize();

            // Unlike GeodesicsFromPointToPoint, this fallback direction is built from the start
            // normal.
            if (approxDirection.Length < 0.9)
            {
                Vector3d testDirection = Vector3d.CrossProduct(normal, Vector3d.XAxis);
                if (testDirection.Length == 0) testDirection = Vector3d.CrossProduct(normal, Vector3d.ZAxis);
                approxDirection = testDirection;
                approxDirection.Unitize();
            }
            // deviation is the centre of the current fan. minimumDistance, angleSolution and
            // finalDirection persist across rounds, so a narrower fan replaces the best direction
            // only when it comes strictly closer.
            double deviation = 0;
            int cpt = 0;
            double minimumDistance = double.MaxValue;
            double angleSolution = 0;
            Vector3d finalDirection = approxDirection;
            bool refine = true;
            double fanWidth = AngleFanWidth;
            do
            {
                cpt++;
                double initialAngle = deviation - fanWidth / 2;
                for (int i = 0; i < NumberOfDivisions; i++)
                {
                    // With AngleFanWidth = PI and 11 divisions, round one samples -PI/2 to PI/2 in
                    // steps of PI/10. Round two samples a width of PI/2 centred on the best angle,
                    // in steps of PI/20.
                    double angle = initialAngle + (double)(i) / (NumberOfDivisions - 1) * fanWidth;

                    Vector3d dir = approxDirection;
                    dir.Rotate(angle, normal);

                    List<Point3d> points = GeodesicPoints(point1, dir);
                    if (points.Count > 1)
                    {
                        // Distance here is from point2 to the traced polyline. Traces with a
                        // single point are skipped.
                        Point3d closestPoint = new Polyline(points).ClosestPoint(point2);
                        double distance = closestPoint.DistanceTo(point2);
                        if (distance < minimumDistance)
                        {
                            minimumDistance = distance;
                            angleSolution = angle;
                            finalDirection = dir;
                        }
                    }
                }
                if(minimumDistance <= Precision)
                {
                    refine = false;
                }
                else
                    refine = true;
                // This halves a local copy of the fan width, so each round searches a narrower
                // fan.
                fanWidth /= 2;
                deviation = angleSolution;
            } while (refine && cpt < NumberOfIterations);


            // Traces the winning direction again to return its points. If no sample was ever
            // measured, this is the unrotated approxDirection.
            return GeodesicPoints(point1, finalDirection);

        }

        /// <summary>
        /// Finds where a ray from pointFrom along direction leaves face faceTo. Each edge is
        /// intersected as an infinite line with the ray; a hit is accepted only if it lies ahead of
        /// the start and its edge parameter is within [0, 1] up to epsilon, and it is then clamped
        /// onto the edge. The farthest accepted hit is snapped back onto the mesh, so its
        /// ComponentIndex tells whether it is on an edge or a vertex. pointTo is null and the
        /// distance 0 when no edge qualifies.
        /// </summary>
        private void GetIntersectionPoint(Mesh mesh, MeshPoint pointFrom, Vector3d direction, int faceTo, out MeshPoint pointTo, out double distanceFromTo)
        {

            //Line from the point given to which direction
            Line lineFrom = new Line(pointFrom.Point, pointFrom.Point + direction);
            //Create the three lines of the face
            Line lineAB = new Line(mesh.Vertices[mesh.Faces[faceTo].A], mesh.Vertices[mesh.Faces[faceTo].B]);
            Line lineAC = new Line(mesh.Vertices[mesh.Faces[faceTo].A], mesh.Vertices[mesh.Faces[faceTo].C]);
            Line lineBC = new Line(mesh.Vertices[mesh.Faces[faceTo].B], mesh.Vertices[mesh.Faces[faceTo].C]);
            //Get the intersection between line to line
            double a, b, c;
            double pAB, pAC, pBC;
            bool resultAB = Rhino.Geometry.Intersect.Intersection.LineLine(lineFrom, lineAB, out a, out pAB, 0, false);
            bool resultAC = Rhino.Geometry.Intersect.Intersection.LineLine(lineFrom, lineAC, out b, out pAC, 0, false);
            bool resultBC = Rhino.Geometry.Intersect.Intersection.LineLine(lineFrom, lineBC, out c, out pBC, 0, false);
            // Misses keep -1, so after the paired Array.Sort they come first and results[2] holds
            // the farthest accepted hit.
            double[] results = new double[] { -1, -1, -1 };
            Point3d[] pts = new Point3d[3];

            if (resultAB && pAB <= 1 + epsilon && pAB >-epsilon && a >0)
            {
                pAB = Math.Min(1, Math.Max(0, pAB));
                results[0] = pointFrom.Point.DistanceTo(lineAB.PointAt(pAB));
                pts[0] = lineAB.PointAt(pAB);
            }
            if (resultAC && pAC <= 1 + epsilon && pAC > -epsilon && b > 0)
            {
                pAC = Math.Min(1, Math.Max(0, pAC));
                results[1] = pointFrom.Point.DistanceTo(lineAC.PointAt(pAC));
                pts[1] = lineAC.PointAt(pAC);
            }
            if (resultBC && pBC <= 1 + epsilon && pBC > -epsilon && c > 0)
            {
                pBC = Math.Min(1, Math.Max(0, pBC));
                results[2] = pointFrom.Point.DistanceTo(lineBC.PointAt(pBC));
                pts[2] = lineBC.PointAt(pBC);
            }
            Array.Sort(results, pts);
            if(results[2] >= 0)
            {
                pointTo = mesh.ClosestMeshPoint(pts[2], double.MaxValue);
                distanceFromTo = pointTo.Point.DistanceTo(pointFrom.Point);
                return;
            }
            distanceFromTo = 0;
            pointTo = null;
            
        }
        public Curve GeodesicCurve(Point3d point, Vector3d direction)
        {
            return new PolylineCurve(GeodesicPoints(point, direction)); 
        }

        /// <summary>
        /// Returns the corner points of the path: the start snapped onto the mesh, then the end of
        /// each step. An empty list means MoveFirstPoint found no exit from the starting face.
        /// </summary>
        public List<Point3d> GeodesicPoints(Point3d point, Vector3d direction)
        {
            //Prepare the output list
            List<Point3d> points = new List<Point3d>();

            int cpt = 0;
            Vector3d currentDir = direction;

            double lengthComputed = 0;
            if (MoveFirstPoint(mesh, point, currentDir, out Trajectory trajTo))
            {
                bool moved;
                points.Add(trajTo.pointFrom.Point);
                do
                {
                    points.Add(trajTo.pointTo.Point);
                    Trajectory trajFrom = trajTo;
                    if (points.Count > 1)
                    {
                        // The start point is already in the list, so this adds the length of the
                        // step just appended.
                        lengthComputed += (points[points.Count - 1].DistanceTo(points[points.Count - 2]));
                    }

                    // Move ray
                    moved = Move(mesh, trajFrom, out trajTo);

                    // The loop ends when Move finds no continuation, after NumberOfSegments steps,
                    // or once the summed length reaches MaximumDistance.
                    cpt += 1;
                } while (moved && cpt < NumberOfSegments && lengthComputed < MaximumDistance);
            }
            return points;
        }

        /// <summary>
        /// Used while walking. Each edge of faceTo is cut by the trajectory's plane, which passes
        /// through trajFrom.pointTo and contains both the incoming direction and the surface
        /// normal. In the entered face the plane meets the entry edge at about distance 0 and one
        /// other edge or vertex, so the farthest accepted hit is the exit point. Hits are filtered,
        /// clamped and snapped as in the ray variant.
        /// </summary>
        private void GetIntersectionPoint(Mesh mesh, Trajectory trajFrom, int faceTo, out MeshPoint pointTo, out double distanceFromTo)
        {

            Line lineAB = new Line(mesh.Vertices[mesh.Faces[faceTo].A], mesh.Vertices[mesh.Faces[faceTo].B]);
            Line lineAC = new Line(mesh.Vertices[mesh.Faces[faceTo].A], mesh.Vertices[mesh.Faces[faceTo].C]);
            Line lineBC = new Line(mesh.Vertices[mesh.Faces[faceTo].B], mesh.Vertices[mesh.Faces[faceTo].C]);

            double AB, AC, BC;

            bool resultAB = Rhino.Geometry.Intersect.Intersection.LinePlane(lineAB, trajFrom.plane, out AB);
            bool resultAC = Rhino.Geometry.Intersect.Intersection.LinePlane(lineAC, trajFrom.plane, out AC);
            bool resultBC = Rhino.Geometry.Intersect.Intersection.LinePlane(lineBC, trajFrom.plane, out BC);
            double[] results = new double[] { -1, -1, -1 };
            Point3d[] pts = new Point3d[3];

            if (resultAB && AB <= 1 + epsilon && AB > -epsilon)
            {
                AB = Math.Min(1, Math.Max(0, AB));
                results[0] = trajFrom.pointTo.Point.DistanceTo(lineAB.PointAt(AB));
                pts[0] = lineAB.PointAt(AB);
            }
            if (resultAC && AC <= 1 + epsilon && AC > -epsilon)
            {
                AC = Math.Min(1, Math.Max(0, AC));
                results[1] = trajFrom.pointTo.Point.DistanceTo(lineAC.PointAt(AC));
                pts[1] = lineAC.PointAt(AC);
            }
            if (resultBC && BC <= 1 + epsilon && BC > -epsilon)
            {
                BC = Math.Min(1, Math.Max(0, BC));
                results[2] = trajFrom.pointTo.Point.DistanceTo(lineBC.PointAt(BC));
                pts[2] = lineBC.PointAt(BC);
            }

            Array.Sort(results, pts);
            if (results[2] >= 0)
            {
                pointTo = mesh.ClosestMeshPoint(pts[2], double.MaxValue);
                distanceFromTo = pointTo.Point.DistanceTo(trajFrom.pointTo.Point);
                return;
            }
            distanceFromTo = 0;
            pointTo = null;

        }


       /// <summary>
       /// Advances the walk by one step. Candidate faces come from trajFrom.GetFaces, which
       /// excludes the face just crossed, and the farthest exit among them becomes the new end.
       /// Returns false to end the trace.
       /// </summary>
       private bool Move(Mesh mesh, Trajectory trajFrom, out Trajectory trajTo)
       {
            //Faces to cross from the end point of the trajectory
            List<int> facesIntersected = trajFrom.GetFaces(mesh);
            MeshPoint meshPoint = null;
            double maxDistance = 0;
            //Looking for the latest intersection
            for (int i = 0; i < facesIntersected.Count; i++)
            {
                GetIntersectionPoint(mesh, trajFrom, facesIntersected[i], out MeshPoint pt, out double dist);
                if (dist > maxDistance)
                {
                    maxDistance = dist;
                    meshPoint = pt;
                }
            }

            if (maxDistance > 0)
            {
                trajTo = new Trajectory(trajFrom.pointTo, meshPoint, mesh, UseSmoothMesh, false);
                return true;
            }
            trajTo = null;
            //no results had been found, we reached the edge
            //we apply a geodesic rule
            if (!StopOnNakedEdge)
            {
                // On an edge, the path turns toward whichever edge end makes the smaller angle
                // with the current direction. The new Trajectory is built with its naked-edge flag
                // set.
                if (trajFrom.pointTo.ComponentIndex.ComponentIndexType == ComponentIndexType.MeshTopologyEdge)
                {
                    int edgeIndex = trajFrom.pointTo.ComponentIndex.Index;
                    IndexPair vertexIndexOfEdge = mesh.TopologyEdges.GetTopologyVertices(edgeIndex);
                    Point3d I = mesh.TopologyVertices[vertexIndexOfEdge.I];
                    Point3d J = mesh.TopologyVertices[vertexIndexOfEdge.J];

                    Vector3d forI = I - trajFrom.pointTo.Point;
                    Vector3d forJ = J - trajFrom.pointTo.Point;
                    // The turn is skipped when the point sits on an edge end, because the angle to
                    // a zero vector is undefined.
                    if (forI.Length > double.Epsilon && forJ.Length > double.Epsilon)
                    {
                        double angleI = Vector3d.VectorAngle(forI, trajFrom.direction);
                        double angleJ = Vector3d.VectorAngle(forJ, trajFrom.direction);
                        if (angleI < angleJ)
                        {
                            trajTo = new Trajectory(trajFrom.pointTo, mesh.ClosestMeshPoint(I, 0.01), mesh, UseSmoothMesh, true);
                        }
                        else
                        {
                            trajTo = new Trajectory(trajFrom.pointTo, mesh.ClosestMeshPoint(J, 0.01), mesh, UseSmoothMesh, true);
                        }
                        return true;
                    }
                }
                else if (trajFrom.pointTo.ComponentIndex.ComponentIndexType == ComponentIndexType.MeshTopologyVertex)
                {
                    // At a vertex, the neighbouring vertex most in line with the current direction
                    // is chosen. NaN angles from zero-length offsets are ignored.
                    int[] indices = mesh.TopologyVertices.ConnectedTopologyVertices(trajFrom.pointTo.ComponentIndex.Index);
                    int idvertex = -1;
                    double minimumAngle = double.MaxValue;
                    foreach (int j in indices)
                    {
                        double angle = Vector3d.VectorAngle(mesh.TopologyVertices[j] - trajFrom.pointTo.Point, trajFrom.direction);
                        if (!double.IsNaN(angle) && !double.IsNegativeInfinity(angle) && angle < minimumAngle)
                        {
                            minimumAngle = angle;
                            idvertex = j;
                        }
                    }

                    if (idvertex >= 0)
                    {
                        trajTo = new Trajectory(trajFrom.pointTo, mesh.ClosestMeshPoint((Point3d)mesh.TopologyVertices[idvertex], 0.01), mesh, UseSmoothMesh, true);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the first step from an arbitrary point. The point is snapped onto the mesh, the
        /// faces touching it are gathered, and the farthest ray exit among them becomes the first
        /// Trajectory. Returns false when no face gives an exit.
        /// </summary>
        private bool MoveFirstPoint(Mesh mesh, Point3d point, Vector3d directionFrom, out Trajectory trajectory)
        {
             
            List<int> facesIntersected = new List<int>();

            List<Vector3d> allDirections = new List<Vector3d>();

            MeshPoint meshPoint = mesh.ClosestMeshPoint(point, 0) ;
            MeshPoint newMeshPoint = null;
            if(meshPoint.ComponentIndex.ComponentIndexType == ComponentIndexType.MeshTopologyVertex )
            {
                // From a vertex, the ray can run exactly along an edge. Probing 10 x Precision
                // ahead detects this, and the direction is then replaced by that edge's unit
                // direction, oriented to agree with the original by the sign of the dot product.
                Point3d probePoint = meshPoint.Point + directionFrom * Precision * 10;
                MeshPoint nextPoint = mesh.ClosestMeshPoint(probePoint, 0);
                if(nextPoint.ComponentIndex.ComponentIndexType == ComponentIndexType.MeshTopologyEdge)
                {
                    Line line = mesh.TopologyEdges.EdgeLine(nextPoint.ComponentIndex.Index);
                    Vector3d dir = line.Direction;
                    directionFrom = directionFrom * dir < 0 ? -dir : dir;
                    directionFrom.Unitize();

                    allDirections.Add(directionFrom);
                }
             
                // Every face around the vertex is a candidate, each paired with the possibly
                // adjusted direction.
                foreach (int id in mesh.TopologyVertices.ConnectedFaces(meshPoint.ComponentIndex.Index))
                {
                    allDirections.Add(directionFrom);
                    facesIntersected.Add(id);
                }

            }
            else if (meshPoint.ComponentIndex.ComponentIndexType == ComponentIndexType.MeshTopologyEdge)
            {
               
                // On an edge, its connected faces are tried: two for an interior edge, one for a
                // naked edge.
                foreach (int i in mesh.TopologyEdges.GetConnectedFaces(meshPoint.ComponentIndex.Index))
                {
                    facesIntersected.Add(i);
                    allDirections.Add(directionFrom);
                }
            }
            else
            { 
                // Otherwise the point lies inside a face, and only that face is tried.
                facesIntersected.Add(meshPoint.ComponentIndex.Index);
                allDirections.Add(directionFrom);
            }
             
            double maxDistance = 0;
            for (int i = 0; i < facesIntersected.Count; i++)
            {
                GetIntersectionPoint(mesh, meshPoint, allDirections[i], facesIntersected[i], out MeshPoint pt, out double dist);
                if (dist > maxDistance)
                {
                    maxDistance = dist;
                    newMeshPoint = pt;
                }
            }
            if (maxDistance > 0)
            {
                trajectory = new Trajectory(meshPoint, newMeshPoint,mesh, UseSmoothMesh, false);
                return true;
            }

            trajectory = null;
            return false;
        }
       
    }

}
