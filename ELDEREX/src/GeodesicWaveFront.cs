/*
 * Computes approximate geodesic distances from a set of points over a triangulated copy of a mesh
 * by spreading windows across faces, nearest first. The constructor seeds a MinHeap with windows
 * on the edges around each source point. It then repeatedly pops the nearest window, unfolds it
 * into the face across its edge with propagate, trims the results against the windows already
 * stored for that edge with intersectWindows, and pushes what survives. A dictionary keyed by
 * Window.GetEdgeKey holds the accepted windows, and distancesOnVertice keeps the best distance
 * found at each vertex; the same loop updates both. The run stops when the heap empties, after
 * limitx - 1 pops, or when the time limit passes, and GetIsoArcs later turns the stored windows
 * into circles at a chosen distance.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using System.Diagnostics;
using System.Linq;

namespace ELDEREX
{
    public class GeodesicWaveFront
    {
        /// <summary>
        /// Triangulated copy of the input mesh; every vertex and face index held in a window refers
        /// to this copy, not to the mesh passed in.
        /// </summary>
        public Mesh mesh { get; }

        /// <summary>
        /// Bound on the main loop counter; because the counter starts at 1, at most limitx - 1
        /// windows are popped and propagated.
        /// </summary>
        public int limitx;

        /// <summary>
        /// Source points left after Point3d.Unset entries are dropped; each one contributes its own
        /// seed windows.
        /// </summary>
        public List<Point3d> points { get; }
        /// <summary>
        /// Shortest distance found for each mesh vertex index of the copy; vertices that are never
        /// reached hold NaN once the constructor returns.
        /// </summary>
        public double[] distancesOnVertice { get; }
        /// <summary>
        /// Every window still held in the edge map after propagation, flattened across edges;
        /// GetIsoDistanceAsArcs reads it.
        /// </summary>
        public List<Window> out_windows { get; }

        public GeodesicWaveFront(Mesh _mesh, List<Point3d> _points, int _limitx = 20000, double timeLimitInSeconds = 5)
        {
            // Work on a duplicate so the caller's mesh is not changed; after converting quads to
            // triangles, every face is handled through A, B and C alone, which both the seeding
            // code and propagate rely on.
            this.mesh = _mesh.DuplicateMesh();
            this.mesh.Faces.ConvertQuadsToTriangles();

            // Create a new list to store the points
            this.points = new List<Point3d>();

            // Iterate over the list of points and filter out the ones that are Unset
            foreach (Point3d point in _points)
            {
                // Unset points are skipped so that a missing input seeds no window.
                if (point != Point3d.Unset)
                {
                    this.points.Add(point);
                }
            }

            this.limitx = _limitx;

            // Priority queue ordered by Window.Min, so the window with the smallest endpoint
            // distance plus ro is propagated first.
            MinHeap heapq = new MinHeap();

            // Windows grouped by the vertex pair of their edge; the two faces of an edge share one
            // list, and intersectWindows uses it to find overlaps.
            Dictionary<long, List<Window>> dic_window = new Dictionary<long, List<Window>>();

            // MaxValue marks a vertex as not yet reached, so any real distance replaces it in
            // UpdateVertexDistances.
            distancesOnVertice = new double[mesh.Vertices.Count];
            for (int i = 0; i < distancesOnVertice.Length; i++)
            {
                distancesOnVertice[i] = double.MaxValue;
            }

            for (int i = 0; i < points.Count; i++)
            {
                // A maximum distance of 0 puts no bound on how far the source point may lie from
                // the mesh.
                MeshPoint meshPoint = mesh.ClosestMeshPoint(points[i], 0);

                // Barycentric weights of the closest point on its face; exact 0 or 1 values decide
                // whether the point sits on a vertex, on an edge or inside the face.
                double og0 = meshPoint.T[0];
                double og1 = meshPoint.T[1];
                double og2 = meshPoint.T[2];

                // Vertex case: a weight is exactly 0 or 1 and a second one is as well, e.g. T =
                // (1, 0, 0). The seed then covers every face around that vertex.
                if ((og0 == 1.0 || og0 == 0.0) && (og1 == 1.0 || og1 == 0.0 || og2 == 1.0 || og2 == 0.0) || (og1 == 1.0 || og1 == 0.0) && (og0 == 1.0 || og0 == 0.0 || og2 == 1.0 || og2 == 0.0))
                {
                    int p = -1;
                    // Matches the closest point to whichever face corner lies within 1e-8 of it,
                    // testing A, then B, then C.
                    if (meshPoint.Point.DistanceTo(mesh.Vertices[mesh.Faces[meshPoint.FaceIndex].A]) < .00000001)
                        p = mesh.Faces[meshPoint.FaceIndex].A;
                    else if (meshPoint.Point.DistanceTo(mesh.Vertices[mesh.Faces[meshPoint.FaceIndex].B]) < .00000001)
                        p = mesh.Faces[meshPoint.FaceIndex].B;
                    else if (meshPoint.Point.DistanceTo(mesh.Vertices[mesh.Faces[meshPoint.FaceIndex].C]) < .00000001)
                        p = mesh.Faces[meshPoint.FaceIndex].C;

                    // Faces are gathered through the topology vertex, so faces that use a
                    // coincident duplicate of the vertex are included; each face gets one seed
                    // window per edge.
                    foreach (int f in mesh.TopologyVertices.ConnectedFaces(mesh.TopologyVertices.TopologyVertexIndex(p)))
                    {
                        heapq.Push(new Window(meshPoint.Point, mesh, mesh.Faces[f].A, mesh.Faces[f].B, f));
                        heapq.Push(new Window(meshPoint.Point, mesh, mesh.Faces[f].A, mesh.Faces[f].C, f));
                        heapq.Push(new Window(meshPoint.Point, mesh, mesh.Faces[f].C, mesh.Faces[f].B, f));
                    }
                }

                else if ((og0 + og1 == 1) || (og0 + og2 == 1) || (og2 + og1 == 1))
                {
                    int n_p0 = -1;
                    int n_p1 = -1;

                    // Finds which edge holds the point by its distance to each finite segment (the
                    // true argument); the tests do not exclude each other, and a later match
                    // overwrites an earlier one.
                    Line first_e = new Line(mesh.Vertices[mesh.Faces[meshPoint.FaceIndex].A], mesh.Vertices[mesh.Faces[meshPoint.FaceIndex].B]);
                    Line second_e = new Line(mesh.Vertices[mesh.Faces[meshPoint.FaceIndex].A], mesh.Vertices[mesh.Faces[meshPoint.FaceIndex].C]);
                    Line third_e = new Line(mesh.Vertices[mesh.Faces[meshPoint.FaceIndex].C], mesh.Vertices[mesh.Faces[meshPoint.FaceIndex].B]);

                    if (first_e.DistanceTo(meshPoint.Point, true) < .0000000001)
                    {
                        n_p0 = mesh.Faces[meshPoint.FaceIndex].A;
                        n_p1 = mesh.Faces[meshPoint.FaceIndex].B;
                    }
                    if (second_e.DistanceTo(meshPoint.Point, true) < .0000000001)
                    {
                        n_p0 = mesh.Faces[meshPoint.FaceIndex].A;
                        n_p1 = mesh.Faces[meshPoint.FaceIndex].C;
                    }

                    if (third_e.DistanceTo(meshPoint.Point, true) < .0000000001)
                    {
                        n_p0 = mesh.Faces[meshPoint.FaceIndex].C;
                        n_p1 = mesh.Faces[meshPoint.FaceIndex].B;

                    }
                    // -1 means the edge has no second face, and in that case only the closest
                    // point's own face is seeded.
                    int num_face = AdjacentFace(mesh, meshPoint.FaceIndex, n_p0, n_p1);

                    if (num_face != -1)
                    {
                        heapq.Push(new Window(meshPoint.Point, mesh, mesh.Faces[num_face].A, mesh.Faces[num_face].B, num_face));
                        heapq.Push(new Window(meshPoint.Point, mesh, mesh.Faces[num_face].A, mesh.Faces[num_face].C, num_face));
                        heapq.Push(new Window(meshPoint.Point, mesh, mesh.Faces[num_face].C, mesh.Faces[num_face].B, num_face));
                    }


                    heapq.Push(new Window(meshPoint.Point, mesh, mesh.Faces[meshPoint.FaceIndex].A, mesh.Faces[meshPoint.FaceIndex].B, meshPoint.FaceIndex));
                    heapq.Push(new Window(meshPoint.Point, mesh, mesh.Faces[meshPoint.FaceIndex].A, mesh.Faces[meshPoint.FaceIndex].C, meshPoint.FaceIndex));
                    heapq.Push(new Window(meshPoint.Point, mesh, mesh.Faces[meshPoint.FaceIndex].C, mesh.Faces[meshPoint.FaceIndex].B, meshPoint.FaceIndex));
                }
                else
                {
                    // Interior case: each of the three edges of the containing face gets a window
                    // whose end distances are the straight 3D distances to the source.
                    heapq.Push(new Window(meshPoint.Point, mesh, mesh.Faces[meshPoint.FaceIndex].A, mesh.Faces[meshPoint.FaceIndex].B, meshPoint.FaceIndex));
                    heapq.Push(new Window(meshPoint.Point, mesh, mesh.Faces[meshPoint.FaceIndex].A, mesh.Faces[meshPoint.FaceIndex].C, meshPoint.FaceIndex));
                    heapq.Push(new Window(meshPoint.Point, mesh, mesh.Faces[meshPoint.FaceIndex].C, mesh.Faces[meshPoint.FaceIndex].B, meshPoint.FaceIndex));
                }
            }

            // Seed windows go into the edge map without overlap checks, and their exact end
            // distances set the first vertex distances.
            foreach (Window w in heapq.GetElements())
            {
                AddWindowToMap(dic_window, w);
                UpdateVertexDistances(w, distancesOnVertice);
            }

            // The clock starts after seeding, so the time limit covers propagation alone.
            var stopwatch = Stopwatch.StartNew();
            int i2;
            // Each pass pops the window with the smallest Min, unfolds it into the next face, and
            // keeps only the parts of the new windows that the windows already on that edge do not
            // beat.
            for (i2 = 1; heapq.Count > 0 && i2 < limitx; i2++)
            {
                if (stopwatch.Elapsed.TotalSeconds >= timeLimitInSeconds)
                    break;

                // Pop cannot return null here, because the loop condition checks Count first.
                Window cur_w = heapq.Pop();
                List<Window> new_Windows = this.propagate(mesh, cur_w);

                // Survivors, including pieces split off inside intersectWindows, are pushed,
                // recorded for later overlap tests, and used to lower the distances of the
                // vertices at their ends.
                foreach (Window w in this.intersectWindows(new_Windows, dic_window))
                {
                    heapq.Push(w);
                    AddWindowToMap(dic_window, w);
                    UpdateVertexDistances(w, distancesOnVertice);
                }
            }

            stopwatch.Stop();

            // Convert to NaN
            for (int i = 0; i < distancesOnVertice.Length; i++)
            {
                // Vertices still at MaxValue were never reached, either because no window touched
                // them or because the loop hit its iteration or time limit, and they become NaN.
                if (distancesOnVertice[i] == double.MaxValue)
                {
                    distancesOnVertice[i] = double.NaN;
                }
            }

            // Windows that intersectWindows removed are already gone from these lists.
            out_windows = dic_window.Values.SelectMany(list => list).ToList();
        }

        /// <summary>
        /// Get the circles of points lying at the given geodesic distance.
        /// </summary>
        public List<Arc> GetIsoDistanceAsArcs(double isoValue)
        {
            return GetIsoArcs(out_windows, mesh, isoValue);
        }



        // PARTIE CALCUL DE DISTANCE
        // ==============================

        /// <summary>
        /// Retrun the other face of an edge
        /// </summary>
        /// <param name="mesh">mesh where edge is</param>
        /// <param name="actualFace">actual face</param>
        /// <param name="n_p0">first index of edge</param>
        /// <param name="n_p1">second index of edge</param>
        /// <returns></returns>
        public int AdjacentFace(Mesh mesh, int actualFace, int n_p0, int n_p1)
        {
            // Mesh vertex indices are mapped to topology vertices so that coincident duplicates
            // count as one point. The method returns the first connected face other than
            // actualFace, or -1 when the pair forms no topology edge or the edge has no second
            // face.
            int ni_point0 = mesh.TopologyVertices.TopologyVertexIndex(n_p0);
            int ni_point1 = mesh.TopologyVertices.TopologyVertexIndex(n_p1);

            int num_edge = mesh.TopologyEdges.GetEdgeIndex(ni_point0, ni_point1);

            if (num_edge != -1)
            {
                foreach (int fi in mesh.TopologyEdges.GetConnectedFaces(num_edge))
                    if (fi != actualFace)
                        return fi;
            }

            return -1;
        }

        /// <summary>
        /// Register all new windows cut or propagate
        /// </summary>
        public List<Window> propagate(Mesh mesh, Window curW)
        {
            // The window is unfolded into a 2D frame with n_point0 at the origin, n_point1 at
            // (eLength, 0), the source above the x axis for tau = -1, and the next face below it.
            // An empty list is returned when no face lies across the edge.
            List<Window> wins = new List<Window>();


            int face = AdjacentFace(mesh, curW.faceIndex, curW.n_point0, curW.n_point1);

            // in case there is a non -1 result (adjacency exists)process the window
            if (face != -1)
            {
                //step 1 : 2D projection of the opposite pf the window
                double xC = .5 * (curW.b0 + curW.b1 + (curW.d0 * curW.d0 - curW.d1 * curW.d1) / (curW.b1 - curW.b0));
                // xC comes from intersecting the circle of radius d0 about (b0, 0) with the circle
                // of radius d1 about (b1, 0); e.g. b0 = 0, b1 = 2, d0 = d1 = √2 gives xC = 1 and,
                // for tau = -1, yC = 1. Max(0, ...) stops rounding from taking the root of a
                // negative number.
                double yC = (curW.tau * (-1) * Math.Sqrt(Math.Max(0, curW.d0 * curW.d0 - ((xC - curW.b0) * (xC - curW.b0)))));
                Point2d sC = new Point2d(xC, yC);

                // Picks the vertex of the next face that is not on the shared edge, replacing A
                // with B and then with C while it matches an edge end.
                int aI = mesh.Faces[face].A;
                if (aI == curW.n_point0 || aI == curW.n_point1)
                {
                    aI = mesh.Faces[face].B;
                }
                if (aI == curW.n_point0 || aI == curW.n_point1)
                {
                    aI = mesh.Faces[face].C;
                }

                double eLength = new Point3d(mesh.Vertices[curW.n_point0]).DistanceTo(new Point3d(mesh.Vertices[curW.n_point1]));
                double nC0 = new Point3d(mesh.Vertices[curW.n_point0]).DistanceTo(new Point3d(mesh.Vertices[aI]));
                double nC1 = new Point3d(mesh.Vertices[curW.n_point1]).DistanceTo(new Point3d(mesh.Vertices[aI]));
                // xN and yN place that vertex by the same two-circle rule, from its distances nC0
                // to the origin and nC1 to (eLength, 0); the negative yN puts the face on the side
                // opposite the source.
                double xN = .5 * (eLength + (nC0 * nC0 - nC1 * nC1) / eLength);
                double yN = (-1) * Math.Sqrt(Math.Max(0, nC0 * nC0 - xN * xN));

                Point2d o = new Point2d(0.0, 0.0);
                Point2d a = new Point2d(eLength, 0.0);
                Point2d n = new Point2d(xN, yN);

                // Obtain all intersections
                double[] oc = intersectionSegmentSegment(xC, yC, curW.b0, 0, 0, 0, xN, yN);
                // Each array holds the crossing of the line from the source through a window end
                // (b0 or b1) with one far edge. Only index 1, the fraction along that edge from
                // its start, is tested: oc and bc use o to n (n_point0 to aI), od and bd use a to
                // n (n_point1 to aI).
                double[] bc = intersectionSegmentSegment(xC, yC, curW.b1, 0, 0, 0, xN, yN);

                double[] od = intersectionSegmentSegment(xC, yC, curW.b0, 0, eLength, 0, xN, yN);
                double[] bd = intersectionSegmentSegment(xC, yC, curW.b1, 0, eLength, 0, xN, yN);

                // case 1 : /west/edge/point/ => {(bc intersc._ _ _od). wind}
                if (isOnInterval(oc[1], 0, 1) && isOnInterval(bc[1], 0, 1))
                {
                    // Case 1: both lines cross edge n_point0 to aI, so the new window lies there.
                    // Its bounds are those fractions times nC0, its end distances are taken from
                    // the unfolded source, and ro carries over. Bounds are measured from the first
                    // vertex argument, and the Window constructor remaps them when that index is
                    // the larger one.
                    double dC0 = getPointOn2DSegment(o, n, oc[1]).DistanceTo(sC);
                    double dC1 = getPointOn2DSegment(o, n, bc[1]).DistanceTo(sC);

                    wins.Add(new Window(
                        curW.n_point0, aI, face,
                        oc[1] * nC0, bc[1] * nC0,
                        dC0, dC1,
                        curW.ro, -1, nC0
                    ));

                    // create new windows on the non-triangulated edges :
                    if (bd[1] <= 0)
                    {
                        // When the line through b1 meets line a to n at or before a, vertex a
                        // (n_point1) becomes a pseudo-source with ro equal to its unfolded
                        // distance to the source plus the old ro. It lights all of edge n_point1
                        // to aI and the part of edge n_point0 to aI from the first window's far
                        // end up to aI.
                        double dC = getPointOn2DSegment(o, n, bc[1]).DistanceTo(a);

                        wins.Add(new Window(
                            curW.n_point1, aI, face,
                            0, nC1,
                            0, nC1,
                            a.DistanceTo(sC) + curW.ro, -1, nC1
                        ));

                        wins.Add(new Window(
                            curW.n_point0, aI, face,
                            bc[1] * nC0, nC0,
                            dC, nC1,
                            a.DistanceTo(sC) + curW.ro, -1, nC0
                        ));
                    }
                }

                // case 2 : /OB/ => {(oc _ _bd). wind, bc _ __CA.wind}
                if (isOnInterval(oc[1], 0, 1) && !isOnInterval(bc[1], 0, 1) && !isOnInterval(od[1], 0, 1) && isOnInterval(bd[1], 0, 1))
                {
                    // Case 2: the lines split across aI, with b0's line crossing edge n_point0 to
                    // aI and b1's line crossing edge n_point1 to aI. Each of those edges gets a
                    // window running up to aI, whose distance to the source is distC.
                    double dC0 = getPointOn2DSegment(o, n, oc[1]).DistanceTo(sC);
                    double dC1 = getPointOn2DSegment(a, n, bd[1]).DistanceTo(sC);
                    double distC = n.DistanceTo(sC);

                    wins.Add(new Window(
                        curW.n_point0, aI, face,
                        oc[1] * nC0, nC0,
                        dC0, distC,
                        curW.ro, -1, nC0
                    ));

                    wins.Add(new Window(
                        curW.n_point1, aI, face,
                        bd[1] * nC1, nC1,
                        dC1, distC,
                        curW.ro, -1, nC1
                    ));
                }

                // case 3 : /edge/east/point/ => {(bd _ _ cd). wind}
                if (isOnInterval(od[1], 0, 1) && isOnInterval(bd[1], 0, 1))
                {
                    // compute length :
                    double dC0 = getPointOn2DSegment(a, n, od[1]).DistanceTo(sC);
                    // Case 3: both lines cross edge n_point1 to aI, so positions are fractions of
                    // nC1 measured from n_point1.
                    double dC1 = getPointOn2DSegment(a, n, bd[1]).DistanceTo(sC);

                    wins.Add(new Window(
                        curW.n_point1, aI, face, od[1] * nC1, bd[1] * nC1,
                        dC0, dC1,
                        curW.ro, -1, nC1
                    ));

                    // Declaration of new windows
                    if (oc[1] <= 0)
                    {
                        // Mirror of case 1: when the line through b0 meets line o to n at or
                        // before o, vertex o (n_point0) becomes the pseudo-source. It lights all
                        // of edge n_point0 to aI and gives a second window on edge n_point1 to aI
                        // that ends at aI.
                        double dC = getPointOn2DSegment(a, n, od[1]).DistanceTo(o);

                        wins.Add(new Window(
                            curW.n_point0, aI, face,
                            0, nC0,
                            0, nC0,
                            o.DistanceTo(sC) + curW.ro, -1, nC0
                        ));

                        wins.Add(new Window(
                            curW.n_point1, aI, face,
                            od[1] * nC1, nC1,
                            dC, nC0,
                            o.DistanceTo(sC) + curW.ro, -1, nC1
                        ));
                    }
                }
            }

            return wins;
        }

        /// <summary>
        /// give a list of windows, remove the windows intersecting the new windows 
        /// 2 window are cross with ance another if : boundIntersc(w0,w1) != False  and  pseudoIntersc(w0.b0 , w0.b1 , w1.b0 , w1.b1)
        /// depending on the distance d, the intersection is different, 	
        /// </summary>
        /// <param name="newWindows"></param>
        /// <param name="oldWindowsMap"></param>
        /// <returns></returns>
        public List<Window> intersectWindows(List<Window> newWindows, Dictionary<long, List<Window>> oldWindowsMap)
        {
            // Works as a queue because a crossing splits windows into pieces that must be checked
            // again against the remaining windows on the edge. Accepted windows are returned but
            // not added to the map here, so windows in one batch are not compared with each other.
            Queue<Window> queueWin = new Queue<Window>(newWindows);
            List<Window> results = new List<Window>();

            while (queueWin.Count > 0)
            {
                Window cur_win = queueWin.Dequeue();
                // Windows on the same vertex pair share a key whichever face they lie in.
                long key = cur_win.GetEdgeKey();

                if (!oldWindowsMap.ContainsKey(key))
                {
                    // --- no old windows on this edge ---
                    results.Add(cur_win);
                    continue;
                }

                List<Window> existing_list = oldWindowsMap[key];
                bool discardCurWin = false;

                // ==== Iterate over existing windows on the same edge ====
                for (int i = existing_list.Count - 1; i >= 0; i--)
                {
                    // Iterating backwards lets RemoveAt drop the current entry without skipping
                    // the one after it.
                    Window exist_win = existing_list[i];

                    // --- FAST REJECTION TEST ---
                    if (cur_win.b1 < exist_win.b0 || cur_win.b0 > exist_win.b1)
                        continue;  // no overlap at all → skip expensive math

                    // ==== full check ====
                    if (cur_win.b0 >= exist_win.b0 && exist_win.b1 >= cur_win.b1)
                    {
                        // cur_win lies inside exist_win. It is dropped if it is farther at a
                        // shared endpoint, or, when it sits strictly inside, if neither of its
                        // ends is nearer than exist_win's distance at the same position. Every
                        // comparison includes ro.
                        if ((cur_win.b0 == exist_win.b0 && cur_win.d0 + cur_win.ro > exist_win.d0 + exist_win.ro) ||
                            (exist_win.b1 == cur_win.b1 && cur_win.d1 + cur_win.ro > exist_win.d1 + exist_win.ro) ||
                            (cur_win.b0 != exist_win.b0 && exist_win.b1 != cur_win.b1 &&
                             cur_win.d0 + cur_win.ro >= DistanceFromSource(exist_win, cur_win.b0) &&
                             cur_win.d1 + cur_win.ro >= DistanceFromSource(exist_win, cur_win.b1)))
                        {
                            discardCurWin = true;
                            break;
                        }
                        continue;
                    }

                    if (cur_win.b0 <= exist_win.b0 && exist_win.b1 <= cur_win.b1)
                    {
                        // exist_win lies inside cur_win. It is removed if cur_win is nearer at a
                        // shared endpoint, and whenever it sits strictly inside, with no distance
                        // test in that case.
                        if ((cur_win.b0 == exist_win.b0 && cur_win.d0 + cur_win.ro < exist_win.d0 + exist_win.ro) ||
                            (exist_win.b1 == cur_win.b1 && cur_win.d1 + cur_win.ro < exist_win.d1 + exist_win.ro) ||
                            (cur_win.b0 != exist_win.b0 && exist_win.b1 != cur_win.b1))
                        {
                            existing_list.RemoveAt(i);
                            continue;
                        }
                        continue;
                    }

                    // Actual intersection test
                    Window w0 = cur_win;
                    // Partial overlap: w1 becomes the window that starts further left and w0 the
                    // one further right, e.g. cur [0, 1] against exist [0.5, 2] gives w1 = cur.
                    Window w1 = exist_win;

                    if (cur_win.b0 <= exist_win.b0 && cur_win.b1 >= exist_win.b0)
                    {
                        w1 = cur_win;
                        w0 = exist_win;
                    }

                    // A, B and C form the quadratic reached by squaring twice the equality sqrt((x
                    // - w0.sx)² + w0.sy²) + w0.ro = sqrt((x - w1.sx)² + w1.sy²) + w1.ro, so a root
                    // is a point on the edge where both windows give the same distance.
                    double a = w0.sx() - w1.sx();
                    double b = w0.ro - w1.ro;
                    double c = (w1.sx() * w1.sx() + w1.sy() * w1.sy()) - (w0.sx() * w0.sx() + w0.sy() * w0.sy()) - (b * b);
                    double A = (a * a) - (b * b);
                    double B = (c * a) + (2 * w0.sx() * b * b);
                    double C = .25 * c * c - (w0.sx() * w0.sx() + w0.sy() * w0.sy()) * b * b;

                    double[] impact_sourcesX = secondOrder(A, B, C);

                    // A root counts only if it lies in both intervals, and NaN from secondOrder
                    // fails both tests. The left window is then kept up to the root and the right
                    // one from the root on, and both pieces replace the two windows in the queue;
                    // if no root qualifies, both windows stay as they are.
                    if (isOnInterval(impact_sourcesX[0], cur_win.b0, cur_win.b1) &&
                        isOnInterval(impact_sourcesX[0], exist_win.b0, exist_win.b1))
                    {
                        queueWin.Enqueue(cutWindowsOnRight(w1, impact_sourcesX[0]));
                        queueWin.Enqueue(cutWindowsOnLeft(w0, impact_sourcesX[0]));
                        existing_list.RemoveAt(i);
                        discardCurWin = true;
                        break;
                    }
                    else if (isOnInterval(impact_sourcesX[1], cur_win.b0, cur_win.b1) &&
                             isOnInterval(impact_sourcesX[1], exist_win.b0, exist_win.b1))
                    {
                        queueWin.Enqueue(cutWindowsOnRight(w1, impact_sourcesX[1]));
                        queueWin.Enqueue(cutWindowsOnLeft(w0, impact_sourcesX[1]));
                        existing_list.RemoveAt(i);
                        discardCurWin = true;
                        break;
                    }
                }

                // cur_win is kept when it was neither dominated nor split.
                if (!discardCurWin)
                {
                    results.Add(cur_win);
                }
            }

            return results;
        }


        /// <summary>
        /// Distance from w's unfolded source to the point (x, 0) on the edge, plus the offset ro.
        /// </summary>
        private static double DistanceFromSource(Window w, double x)
        {
            return Math.Sqrt(Math.Pow(x - w.sx(), 2) + w.sy() * w.sy()) + w.ro;
        }

        // AJOUTER UNE FENETRE A LA MAP
        public void AddWindowToMap(Dictionary<long, List<Window>> map, Window w)
        {
            long key = w.GetEdgeKey();

            if (!map.ContainsKey(key))
            {
                map[key] = new List<Window>();
            }

            map[key].Add(w);
        }

        /// <summary>
        /// Returns both real roots of A x² + B x + C, the one with +√delta first; a negative
        /// discriminant or A = 0 gives NaN for both.
        /// </summary>
        public double[] secondOrder(double A, double B, double C)
        {
            double[] results = new double[2];
            double delta = B * B - 4 * A * C;
            if (delta >= 0 && A != 0)
            {
                results[0] = (-B + Math.Sqrt(delta)) / (2 * A);
                results[1] = (-B - Math.Sqrt(delta)) / (2 * A);
            }
            else
            {
                results[0] = double.NaN;
                results[1] = double.NaN;
            }
            return results;
        }

        // FONCTION INTERSECTION SEGMENT SEGMENT DANS LE PLAN
        public double[] intersectionSegmentSegment(double a_x, double a_y, double b_x, double b_y, double c_x, double c_y, double d_x, double d_y)
        {
            // Solves a + t (b - a) = c + u (d - c) by Cramer's rule, giving results[0] = t along a
            // to b and results[1] = u along c to d, neither clipped to [0, 1]. E.g. a = (0, 1), b
            // = (0, -1), c = (-1, 0), d = (1, 0) gives det -4 and t = u = 0.5, the origin;
            // parallel lines give NaN.
            double[] results = new double[2];

            double control_x = a_x - b_x;
            double control_v = d_x - c_x;
            double control_y = a_y - b_y;
            double control_w = d_y - c_y;
            double control_cx = a_x - c_x;
            double control_cy = a_y - c_y;

            double det_inv = control_x * control_w - control_v * control_y;

            if (det_inv != 0)
            {
                results[0] = (1 / det_inv) * (control_cx * control_w - control_v * control_cy);
                results[1] = (1 / det_inv) * (control_cy * control_x - control_y * control_cx);
            }
            else
            {
                results[0] = double.NaN;
                results[1] = double.NaN;
            }
            return results;
        }

        // OBTENIR UN POINT SUR UN SEGMENT 2D AVEC UN COEFF
        public Point2d getPointOn2DSegment(Point2d p0, Point2d p1, double coeff)
        {
            // coeff 0 gives p0 and 1 gives p1; values outside [0, 1] extend past the segment.
            return new Point2d(((p1 - p0) * coeff) + p0);
        }

        public bool isOnInterval(double test, double min, double max)
        {
            // Inclusive at both ends; every comparison with NaN is false, so NaN never lies on an
            // interval.
            return test <= max && test >= min;
        }



        /// <summary>
        /// Keeps the left part [b0, bx]; the new d1 is the distance from the unfolded source to
        /// (bx, 0), so the piece keeps the same source, ro and tau.
        /// </summary>
        public Window cutWindowsOnRight(Window win, double bx)
        {
            return new Window(win.n_point0, win.n_point1, win.faceIndex, win.b0, bx,
                 win.d0, Math.Sqrt(Math.Pow(bx - win.sx(), 2) + win.sy() * win.sy()), win.ro,
                  win.tau, win.edgeLength);
        }


        /// <summary>
        /// Keeps the right part [bx, b1], with a new d0 measured the same way.
        /// </summary>
        public Window cutWindowsOnLeft(Window win, double bx)
        {
            return new Window(win.n_point0, win.n_point1, win.faceIndex, bx, win.b1,
                 Math.Sqrt(Math.Pow(bx - win.sx(), 2) + win.sy() * win.sy()), win.d1, win.ro,
                  win.tau, win.edgeLength);
        }


        /// <summary>
        /// One 3D segment per window, in the same order as the input.
        /// </summary>
        public List<Line> windowsToLines(Mesh mesh, List<Window> list_Windows)
        {
            List<Line> result = new List<Line>(list_Windows.Count);
            foreach (Window curWin in list_Windows)
            {
                result.Add(toLine(mesh, curWin));
            }
            return result;
        }

        public Line toLine(Mesh mesh, Window win)
        {
            return new Line(
                toPoint(mesh, win, win.b0),
                toPoint(mesh, win, win.b1)
            );
        }

        /// <summary>
        /// Walks b_val units from vertex n_point0 toward n_point1; b is a length along the edge,
        /// not a fraction.
        /// </summary>
        public Point3d toPoint(Mesh mesh, Window win, double b_val)
        {
            Vector3d vector = new Vector3d(mesh.Vertices[win.n_point1]) - new Vector3d(mesh.Vertices[win.n_point0]);
            vector.Unitize();
            return new Point3d(mesh.Vertices[win.n_point0]) + (vector * b_val);
        }


        /// <summary>
        /// Update the shortest distance from a source point to all vertices in the mesh.
        /// </summary>
        public void UpdateVertexDistances(Window w, double[] distancesOnVertice)
        {
            // An end distance reaches a vertex only when the window touches that vertex: b0 at 0
            // for n_point0, or b1 at edgeLength for n_point1, each within 1e-18. E.g. b0 = 0, d0 =
            // 1.2, ro = 0.5 offers 1.7 to n_point0, kept only if lower.
            if (w.b0 <= 1e-18)
            {
                double newVal = w.d0 + w.ro;
                if (newVal < distancesOnVertice[w.n_point0])
                    distancesOnVertice[w.n_point0] = newVal;
            }
            if (Math.Abs(w.b1 - w.edgeLength) < 1e-18)
            {
                double newVal = w.d1 + w.ro;
                if (newVal < distancesOnVertice[w.n_point1])
                    distancesOnVertice[w.n_point1] = newVal;
            }
        }

        /// <summary>
        /// Each window that may hold the distance isoValue yields one circle, centred on its
        /// unfolded source, with radius isoValue - ro, in the plane of the window's face.
        /// </summary>
        public static List<Arc> GetIsoArcs(List<Window> windows, Mesh mesh, double isoValue)
        {
            var arcs = new List<Arc>();

            foreach (var w in windows)
            {
                // A window is skipped when isoValue is below its nearer end distance or above d0 +
                // edgeLength + ro.
                double dMin = Math.Min(w.d0, w.d1) + w.ro;

                // Skip windows that don't intersect this isovalue
                if (isoValue < dMin || isoValue > w.d0 + w.edgeLength + w.ro)
                    continue;


                // Local coordinates
                double y0 = .5 * (w.b0 + w.b1 + (w.d0 * w.d0 - w.d1 * w.d1) / (w.b1 - w.b0));
                // y0 is the source position along the edge from n_point0 and x0 its distance off
                // the edge, by the same two-circle rule as Window.sx and sy; e.g. b0 = 0, b1 = 2,
                // d0 = d1 = √2 gives y0 = 1 and x0 = 1.
                double x0 = Math.Sqrt(Math.Max(0, w.d0 * w.d0 - (y0 - w.b0) * (y0 - w.b0)));



                // Convert 2D local to 3D space
                Point3d A = new Point3d(mesh.Vertices[w.n_point0]);
                Point3d B = new Point3d(mesh.Vertices[w.n_point1]);
                Vector3d dirT = B - A; dirT.Unitize();
                Vector3d normal = new Vector3d(mesh.FaceNormals[w.faceIndex]);
                // normal × dirT lies in the face plane at right angles to the edge; x0 is never
                // negative, so the centre is placed on the dirN side.
                Vector3d dirN = Vector3d.CrossProduct(normal, dirT);
                dirN.Unitize();

                Point3d center3d = A + dirT * y0 + dirN * x0;


                // Compute intersection with r = isoValue
                double r = isoValue-w.ro;


                // E.g. isoValue 2 with ro 0.5 gives radius 1.5; a radius of zero or less skips the
                // window.
                if (r <= 0) continue;

                Plane plane = new Plane(center3d, normal);
                Circle circle = new Circle(plane, r);
                // Arc(Circle, double) takes the angle in radians, so each arc spans 6.0 radians, a
                // little under a full turn.
                arcs.Add(new Arc(circle, 6.0));

            }
            return arcs;
        }
    }
}
