/*
 * Splits a quad mesh into strips of faces and builds geometry along each strip. A walk starts from
 * a free face and one of its edges. FaceEdge.NextFaceEdge then repeatedly crosses each face to the
 * edge most nearly opposite its entry edge, and meshFaceRow records the strip number of every face
 * claimed. Each Strip keeps the face/edge pairs it crossed, and its GetLines turns them into rung
 * lines across the strip. QuadMeshStripperTools derives a chained polyline per strip from
 * consecutive rungs and, if asked, a mesh of two quads per rung pair; a strip method must run
 * before the GetMiddle methods, because those read lst_strips.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;

namespace ELDEREX
{
    public class QuadMeshStripper
    {
        /// <summary>
        /// Held by reference; the strip methods and the middle-line methods all read topology and
        /// positions from this same mesh.
        /// </summary>
        Mesh mesh;

        /// <summary>
        /// Strips from the last strip method call; each such call replaces the list.
        /// </summary>
        public List<Strip> lst_strips;

        public int limit;
        /// <summary>
        /// One entry per face: the number of the strip that claimed it, or -1 while the face is
        /// free. Strip numbers start at 0 and follow creation order.
        /// </summary>
        public int [] meshFaceRow;

        /// <summary>
        /// Marks every face free; no strips exist until a strip method runs.
        /// </summary>
        public QuadMeshStripper (Mesh arg_mesh)
        {
            mesh = arg_mesh;
            lst_strips = new List<Strip>();

            meshFaceRow = new int[mesh.Faces.Count];
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                meshFaceRow[i] = -1;
            }
        }

        /// <summary>
        /// Same walk as the three-argument MethodZ, but each strip's face cap is drawn from a
        /// Random seeded with seed, between limitNumberFAcesMin and limitNumberFAcesMax inclusive,
        /// so the same seed repeats the same strips. limit1 caps the number of strips, and
        /// limitAngle, in radians, goes to NextFaceEdge.
        /// </summary>
        public void MethodZ(double limitAngle, int limit1, int limitNumberFAcesMin, int limitNumberFAcesMax, int seed)
        {
            lst_strips = new List<Strip>();

            meshFaceRow = new int[mesh.Faces.Count];

            int f = 0;

            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                meshFaceRow[i] = -1;
            }

            //seed
            Random rnd = new Random(seed);

            Strip thisStrip = new Strip(mesh);

            // Each strip starts at the free face whose edge midpoint has the lowest Z.
            FaceEdge curFace = FaceEdge.GetLowerFreeFace(mesh, meshFaceRow);

            int g = 0;
            // Stops when no free face is left (the FaceEdge comes back with -1) or after limit1
            // strips.
            while (curFace.faceIndex != -1 && curFace.topologyEdgeIndex != -1 && g < limit1 && meshFaceRow[curFace.faceIndex] == -1)
            {
                thisStrip.AddFace(curFace);
                meshFaceRow[curFace.faceIndex] = f;

                // This call also writes the exit edge into curFace.nextTopologyEdgeIndex, the very
                // object just added to the strip, which Strip.GetLines later reads for the closing
                // rung.
                FaceEdge befFace = FaceEdge.NextFaceEdge(mesh, meshFaceRow, ref curFace, limitAngle);
                FaceEdge intFace = new FaceEdge(befFace);
                // Next's upper bound is exclusive, hence the +1: with min 3 and max 5 the cap is
                // 3, 4 or 5.
                int limitNumberFAces = rnd.Next(limitNumberFAcesMin, limitNumberFAcesMax + 1);
                // Extends the strip while the next face exists, is unclaimed and the cap is not
                // reached. The start face is not counted, so a cap of 3 yields up to 4 faces.
                for (int i = 0; intFace.faceIndex != -1 && intFace.topologyEdgeIndex != -1 && i < limitNumberFAces && meshFaceRow[intFace.faceIndex] == -1; i++)
                {
                    meshFaceRow[intFace.faceIndex] = f;
                    befFace = new FaceEdge(intFace);
                    thisStrip.AddFace(befFace);
                    intFace = FaceEdge.NextFaceEdge(mesh, meshFaceRow, ref befFace, limitAngle);
                }
                // Stored even when only the start face was added; a fresh Strip is then made for
                // the next walk.
                lst_strips.Add(thisStrip);
                thisStrip = new Strip(mesh);
                g++;
                f++;
                curFace = FaceEdge.GetLowerFreeFace(mesh, meshFaceRow);
            }
        }
        /// <summary>
        /// Fixed-cap variant: every strip may add up to limitNumberFAces faces past its start face.
        /// </summary>
        public void MethodZ(double limitAngle, int limit1, int limitNumberFAces)
        {
            lst_strips = new List<Strip>();

            meshFaceRow = new int[mesh.Faces.Count];

            int f = 0;

            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                meshFaceRow[i] = -1;
            }

            Strip thisStrip = new Strip(mesh);

            FaceEdge curFace = FaceEdge.GetLowerFreeFace(mesh, meshFaceRow);

            int g = 0;
            while (curFace.faceIndex != -1 && curFace.topologyEdgeIndex != -1 && g < limit1 && meshFaceRow[curFace.faceIndex] == -1)
            {
                thisStrip.AddFace(curFace);
                meshFaceRow[curFace.faceIndex] = f;

                FaceEdge befFace = FaceEdge.NextFaceEdge(mesh, meshFaceRow, ref curFace, limitAngle);
                FaceEdge intFace = new FaceEdge(befFace);
                for (int i = 0; intFace.faceIndex != -1 && intFace.topologyEdgeIndex != -1 && i < limitNumberFAces && meshFaceRow[intFace.faceIndex] == -1; i++)
                {
                    meshFaceRow[intFace.faceIndex] = f;
                    befFace = new FaceEdge(intFace);
                    thisStrip.AddFace(befFace);
                    intFace = FaceEdge.NextFaceEdge(mesh, meshFaceRow, ref befFace, limitAngle);
                }
                lst_strips.Add(thisStrip);
                thisStrip = new Strip(mesh);
                g++;
                f++;
                curFace = FaceEdge.GetLowerFreeFace(mesh, meshFaceRow);
            }
        }

        /// <summary>
        /// Like the fixed-cap MethodZ, but seeds come from GetFirstFreeFace, and neither loop tests
        /// meshFaceRow. A walk therefore continues into faces already claimed and gives them the
        /// current strip number.
        /// </summary>
        public void Method1(double limitAngle, int limitofStrips, int limitNumberOfFaces)
        {
            lst_strips = new List<Strip>();

            meshFaceRow = new int[mesh.Faces.Count];

            int f = 0;

            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                meshFaceRow[i] = -1;
            }

            Strip thisStrip = new Strip(mesh);

            FaceEdge curFace = FaceEdge.GetFirstFreeFace(mesh, meshFaceRow);

            int g = 0;
            while (curFace.faceIndex != -1 && curFace.topologyEdgeIndex != -1 && g < limitofStrips)
            {
                thisStrip.AddFace(curFace);
                meshFaceRow[curFace.faceIndex] = f;

                FaceEdge befFace = FaceEdge.NextFaceEdge(mesh, meshFaceRow, ref curFace, limitAngle);
                FaceEdge intFace = new FaceEdge(befFace);
                for (int i = 0; intFace.faceIndex != -1 && intFace.topologyEdgeIndex != -1 && i < limitNumberOfFaces; i++)
                {
                    meshFaceRow[intFace.faceIndex] = f;
                    befFace = new FaceEdge(intFace);
                    thisStrip.AddFace(befFace);
                    intFace = FaceEdge.NextFaceEdge(mesh, meshFaceRow, ref befFace, limitAngle);
                }
                lst_strips.Add(thisStrip);
                thisStrip = new Strip(mesh);
                g++;
                f++;
                curFace = FaceEdge.GetFirstFreeFace(mesh, meshFaceRow);
            }
        }

        /// <summary>
        /// For each strip, GetMiddleLines2 turns the rungs into a point chain, which is returned as
        /// consecutive segments. The segments of all strips go into one flat list; angles are in
        /// radians.
        /// </summary>
        public List<Line> GetMiddleLines(double arg_angle, double arg_shift_angle)
        {
            List<Line> res = new List<Line>();
            foreach (Strip s in lst_strips)
            {
                List<Point3d> points;
                QuadMeshStripperTools.GetMiddleLines2(mesh, s.GetLines(), arg_angle, arg_shift_angle, out points);
                res.AddRange(QuadMeshStripperTools.LinesFromPoints(points));
            }
            return res;
        }
        
        /// <summary>
        /// One mesh per strip. The chain's end points are first moved onto the world XY plane, then
        /// MeshFromLines joins both ends of each rung to the chain.
        /// </summary>
        public List<Mesh> GetMiddleMeshes(double arg_angle, double arg_shift_angle)
        {
            List<Mesh> res = new List<Mesh>();
            foreach (Strip s in lst_strips)
            {
                List<Point3d> points;
                QuadMeshStripperTools.GetMiddleLines2(mesh, s.GetLines(), arg_angle, arg_shift_angle, out points);
                QuadMeshStripperTools.ExtendPointsToPlane(ref points, Plane.WorldXY, 100);

                res.Add(QuadMeshStripperTools.MeshFromLines(s.GetLines(), points));
            }
            return res;
        }
    }

    public class QuadMeshStripperTools
    {
        /// <summary>
        /// For each pair of consecutive lines i and i+1, adds one quad from their start points to
        /// points i+1 and i, and one quad from their end points to the same two points. Vertices
        /// are not shared, 8 per pair, so 3 lines and 3 points give 2 pairs, 16 vertices and 4
        /// faces.
        /// </summary>
        public static Mesh MeshFromLines(List<Line> arg_lst_lines, List<Point3d> arg_lst_points)
        {
            Mesh res = new Mesh();

            // Fewer than two lines or fewer than two points gives count 0 and an empty mesh.
            int count = Math.Min(arg_lst_lines.Count - 1, arg_lst_points.Count - 1);

            for (int i = 0; i < count; i++)
            {
                res.Vertices.Add(arg_lst_lines[i].PointAt(0));
                res.Vertices.Add(arg_lst_lines[i + 1].PointAt(0));
                res.Vertices.Add(arg_lst_points[i + 1]);
                res.Vertices.Add(arg_lst_points[i]);

                res.Vertices.Add(arg_lst_lines[i].PointAt(1));
                res.Vertices.Add(arg_lst_lines[i + 1].PointAt(1));
                res.Vertices.Add(arg_lst_points[i + 1]);
                res.Vertices.Add(arg_lst_points[i]);

                res.Faces.AddFace(i * 8, i * 8 + 1, i * 8 + 2, i * 8 + 3);
                res.Faces.AddFace(i * 8 + 4, i * 8 + 5, i * 8 + 6, i * 8 + 7);
            }

            res.RebuildNormals();
            return res;

        }

        /// <summary>
        /// Moves the first point to where the line through points[0] and points[1] meets the plane.
        /// Moves the last point likewise along the line through the last two points; at least two
        /// points are needed.
        /// </summary>
        public static void ExtendPointsToPlane(ref List<Point3d> points, Plane arg_plane, double arg_distance)
        {
            Line line = new Line(points[0], points[1]);
            double t = 0;
            Intersection.LinePlane(line, arg_plane, out t);
            Point3d p0 = line.PointAt(t);
            points[0] = p0;

            line = new Line(points[points.Count - 1], points[points.Count - 2]);
            t = 0;
            Intersection.LinePlane(line, arg_plane, out t);
            Point3d p1 = line.PointAt(t);
            points[points.Count - 1] = p1;

            return;

        }

        /// <summary>
        /// n points give n-1 segments; zero or one point gives an empty list.
        /// </summary>
        public static List<Line> LinesFromPoints(List<Point3d> points)
        {
            List<Line> res = new List<Line>();
            for (int i = 0; i < points.Count - 1; i++)
            {
                res.Add(new Line(points[i], points[i + 1]));
            }
            return res;
        }

        /// <summary>
        /// Counts the faces already assigned to a strip, not the strips.
        /// </summary>
        public static int CountNumberOfRowsDone(int []meshFaceRow)
        {
            int num = 0;
            foreach (int i in meshFaceRow)
            {
                if (0 <= i)
                {
                    num++;
                }
            }
            return num;
        }

        /// <summary>
        /// Builds one mesh per strip number in meshFaceRow, each holding only that strip's faces.
        /// </summary>
        public static List<Mesh> GetStrips(Mesh mesh, int[] meshFaceRow)
        {
            int maxVal = 0;
            foreach (int i in meshFaceRow)
            {
                // The mesh count is the largest strip number plus one: rows {0, 2, -1} give 3
                // meshes, and all -1 gives none.
                maxVal = Math.Max(maxVal, i + 1);
            }
            Mesh[] resMeshes = new Mesh[maxVal];
            for (int i = 0; i < resMeshes.Length; i++)
            {
                resMeshes[i] = new Mesh();
                // All vertices are copied so the face indices stay valid; Compact below removes
                // those the strip does not use.
                resMeshes[i].Vertices.AddVertices(mesh.Vertices);
                for (int j = 0; j < meshFaceRow.Length; j++)
                {
                    if (meshFaceRow[j] == i)
                    {
                        resMeshes[i].Faces.AddFace(mesh.Faces[j]);
                    }
                }
                resMeshes[i].RebuildNormals();
                resMeshes[i].Compact();
            }
            // The meshes are returned through SingletonLicence.Instance.ApplyLicenceToListOfMeshes
            // rather than directly.
            return SingletonLicence.Instance.ApplyLicenceToListOfMeshes(resMeshes.ToList(), 1);
        }

        /// <summary>
        /// Chains lines along the strip. The first line comes from the first two rungs. At each
        /// inner rung, the current line is cut by a plane through that rung's midpoint, and a new
        /// line is built through the cut point and the next rung pair. points gets the first line's
        /// start, each cut point, and the point where the last line meets world XY, so it has as
        /// many points as there are rungs; at least two rungs are needed.
        /// </summary>
        public static List<Line> GetMiddleLines2(Mesh arg_mesh, List<Line>arg_lst_lines, double arg_angle, double arg_shift_angle, out List<Point3d> points)
        {
            List<Line> res = new List<Line>();
            points = new List<Point3d>();
            Line line = GetLine(arg_mesh, arg_lst_lines[0], arg_lst_lines[1], arg_angle, arg_shift_angle);
            res.Add(line);
            points.Add(line.PointAt(0));
            for (int i = 1; i < arg_lst_lines.Count -1; i++)
            {
                //связать 3 линии

                Vector3d norm0 = GetNormal(arg_lst_lines, i - 1, i);
                Vector3d norm1 = GetNormal(arg_lst_lines, i, i + 1);
                // The summed unit normals of the two rung pairs meeting at rung i give their
                // average direction. The cutting plane contains rung i and that direction, so it
                // splits the bend between the two pairs.
                Vector3d mid = norm0 + norm1;
                Vector3d norm = Vector3d.CrossProduct(arg_lst_lines[i].Direction, mid);
                Plane plane = new Plane(arg_lst_lines[i].PointAt(0.5), norm);
                double t = 0;
                Intersection.LinePlane(line, plane, out t);
                points.Add(line.PointAt(t));

                // The new line passes through the cut point, so consecutive lines join there.
                line = GetLine(arg_lst_lines[i], arg_lst_lines[i + 1], line.PointAt(t));
                res.Add(line);
            }
            double t1 = 0;
            Intersection.LinePlane(line, Plane.WorldXY, out t1);
            points.Add(line.PointAt(t1));
            return res;
        }

        /// <summary>
        /// Unit normal of the plane spanned by the first line's direction and the vector from its
        /// start to the second line's start.
        /// </summary>
        public static Vector3d GetNormal(List<Line> arg_lst_lines, int arg_index_0, int arg_index_1)
        {
            Line line_0 = arg_lst_lines[arg_index_0];
            Line line_1 = arg_lst_lines[arg_index_1];

            Vector3d dir0 = new Vector3d(line_0.Direction);
            Vector3d dir1 = line_1.PointAt(0) - line_0.PointAt(0);

            Vector3d norm = Vector3d.CrossProduct(dir0, dir1);
            norm.Unitize();
            return norm;
        }

        /// <summary>
        /// One clipped line per consecutive rung pair, each computed on its own, unlike the chained
        /// GetMiddleLines2.
        /// </summary>
        public static List<Line> GetMiddleLines(Mesh arg_mesh, List<Line> arg_lst_lines, double arg_angle, double arg_shift_angle)
        {
            List<Line> res = new List<Line>();
            for (int i = 0; i < arg_lst_lines.Count - 1; i++)
            {                
                res.Add(GetLine(arg_mesh, arg_lst_lines[i], arg_lst_lines[i + 1], arg_angle, arg_shift_angle));
            }
            return res;
        }

        /// <summary>
        /// The plane through both start points and point meets the plane through both end points
        /// and point, so their intersection line passes through point.
        /// </summary>
        public static Line GetLine(Line arg_line0 ,Line arg_line1, Point3d point)
        {
            Plane plane0 = new Plane(arg_line0.PointAt(0), arg_line1.PointAt(0), point);
            Plane plane1 = new Plane(arg_line0.PointAt(1), arg_line1.PointAt(1), point);
            Line res = Line.Unset;

            Intersection.PlanePlane(plane0, plane1, out res);

            return res;
        }
        /// <summary>
        /// Builds two planes, one through the start points of two rungs and one through their end
        /// points, each tilted about its rung-to-rung vector. Returns the segment of their
        /// intersection line that lies between the two rungs; angles are in radians.
        /// </summary>
        public static Line GetLine(Mesh arg_mesh, Line arg_line0, Line arg_line1, double arg_angle, double shift_angle)
        {
            Vector3d dx0 = arg_line1.PointAt(0) - arg_line0.PointAt(0);
            Vector3d dy0 = arg_line1.PointAt(1) - arg_line0.PointAt(1);
            Vector3d dz0 = arg_line0.Direction;

            // Normal of the strip between the two rungs, from the rung direction and the step to
            // the next rung.
            Vector3d dz1 = Vector3d.CrossProduct(dz0, dx0);

            // The mesh normal near the second rung's midpoint, searched within distance 100, sets
            // the sign d, so the tilt follows the mesh's facing however the rungs are oriented.
            MeshPoint mPoint = arg_mesh.ClosestMeshPoint(arg_line1.PointAt(0.5), 100);
            Vector3d normP = arg_mesh.NormalAt(mPoint);
            double d = -1;
            if ((dz1 * normP) < 0)
            {
                d = -1;
            }
            else d = 1;

            // arg_angle enters this rotation and the one below with opposite signs, while
            // shift_angle enters both with the same sign.
            dz1.Rotate((arg_angle + shift_angle) * d, dx0);

            // The cross product order is reversed against dz1, so for parallel rungs this normal
            // points the other way.
            Vector3d dz2 = Vector3d.CrossProduct(dy0, dz0);

            dz2.Rotate((-arg_angle + shift_angle) * d, dy0);

            Plane plane0 = new Plane(arg_line0.PointAt(0), dx0, dz1);
            Plane plane1 = new Plane(arg_line0.PointAt(1), dy0, dz2);

            Line line = Line.Unset;

            Intersection.PlanePlane(plane0, plane1, out line);

            double t00;
            // Parameters where the line crosses the planes through each rung endpoint, normal to
            // the step between rungs. Taking the least and greatest trims the line to the span of
            // both rungs.
            Intersection.LinePlane(line, new Plane(arg_line0.PointAt(0), dx0), out t00);
            double t10;
            Intersection.LinePlane(line, new Plane(arg_line0.PointAt(1), dy0), out t10);
            double t01;
            Intersection.LinePlane(line, new Plane(arg_line1.PointAt(0), dx0), out t01);
            double t11;
            Intersection.LinePlane(line, new Plane(arg_line1.PointAt(1), dy0), out t11);

            double min = Math.Min(Math.Min(t00, t10), Math.Min(t01, t11));
            double max = Math.Max(Math.Max(t00, t10), Math.Max(t01, t11));

            return new Line(line.PointAt(min), line.PointAt(max));
        }
    }

    /// <summary>
    /// A face paired with the topology edge through which a walk entered it; -1 in faceIndex or
    /// topologyEdgeIndex means none.
    /// </summary>
    public class FaceEdge
    {
        public int faceIndex;
        public int topologyEdgeIndex;

        /// <summary>
        /// Edge through which the walk left this face, set by NextFaceEdge; -1 until then.
        /// </summary>
        public int nextTopologyEdgeIndex;

        public FaceEdge()
        {
            faceIndex = -1;
            topologyEdgeIndex = -1;
            nextTopologyEdgeIndex = -1;
        }

        public FaceEdge(FaceEdge arg_faceEdge)
        {
            faceIndex = arg_faceEdge.faceIndex;
            topologyEdgeIndex = arg_faceEdge.topologyEdgeIndex;
            nextTopologyEdgeIndex = arg_faceEdge.nextTopologyEdgeIndex;
        }
        public bool IsOk()
        {
            return faceIndex != -1 && topologyEdgeIndex != -1;
        }

        /// <summary>
        /// Among the other edges of precFaceEdge's face, picks the one whose midpoint direction
        /// from the face centre is closest in angle to the direction from the entry edge's midpoint
        /// to the centre. On a square quad the opposite edge scores 0 and the sides about π/2, so a
        /// limitAngle below π/2 accepts only the opposite edge. Returns the face beyond the chosen
        /// edge, or -1 there on a boundary; if no edge is under limitAngle, both indices stay -1.
        /// </summary>
        public static FaceEdge NextFaceEdge(Mesh mesh, int[] meshFaceRow, ref FaceEdge precFaceEdge, double limitAngle)
        {
            FaceEdge res = new FaceEdge();

            Line edge = mesh.TopologyEdges.EdgeLine(precFaceEdge.topologyEdgeIndex);

            Point3d facePoint = mesh.Faces.GetFaceCenter(precFaceEdge.faceIndex);

            Vector3d toFace = facePoint - edge.PointAt(0.5);

            toFace.Unitize();

            int[] topEd = mesh.TopologyEdges.GetEdgesForFace(precFaceEdge.faceIndex);

            double min = limitAngle;

            for (int t = 0; t < topEd.Length; t++)
            {
                int topologyEdgeIndex = topEd[t];
                if (topologyEdgeIndex != precFaceEdge.topologyEdgeIndex)
                {
                    int[] faces = mesh.TopologyEdges.GetConnectedFaces(topologyEdgeIndex);
                    double val = Math.Abs(Vector3d.VectorAngle(mesh.TopologyEdges.EdgeLine(topologyEdgeIndex).PointAt(0.5) - mesh.Faces.GetFaceCenter(precFaceEdge.faceIndex), toFace));
                    if (val < min)
                    {
                        min = val;
                        // An edge with fewer than two faces is naked: the edge is still recorded,
                        // but the walk ends there.
                        if (faces.Length >= 2)
                        {
                            if (faces[0] == precFaceEdge.faceIndex)
                            {
                                res.faceIndex = faces[1];
                            }
                            else res.faceIndex = faces[0];
                        }
                        else res.faceIndex = -1;
                        // Written on the caller's object even when no face lies beyond, so a
                        // strip's last face still gets its exit edge.
                        precFaceEdge.nextTopologyEdgeIndex = topologyEdgeIndex;
                        res.topologyEdgeIndex = topologyEdgeIndex;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Scans every edge and each free face on it, keeping the pair with the lowest edge
        /// midpoint Z; on ties the first one found wins. With no free face, both indices stay -1.
        /// </summary>
        public static FaceEdge GetLowerFreeFace(Mesh mesh, int[] meshFaceRow)
        {
            FaceEdge res = new FaceEdge();
            double val = double.MaxValue;
            for (int i = 0; i < mesh.TopologyEdges.Count; i++)
            {
                int[] indexFaces = mesh.TopologyEdges.GetConnectedFaces(i);
                Line line = mesh.TopologyEdges.EdgeLine(i);
                if (indexFaces.Length >= 1)
                {
                    for (int j = 0; j < indexFaces.Length; j++)
                    {
                        if (meshFaceRow[indexFaces[j]] == -1)
                        {
                            if (line.PointAt(0.5).Z < val)
                            {
                                val = line.PointAt(0.5).Z;
                                res.faceIndex = indexFaces[j];
                                res.topologyEdgeIndex = i;
                            }
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// The break only leaves the inner loop, so the scan goes on. The result is the
        /// highest-index edge that touches a free face, paired with that edge's first free face.
        /// </summary>
        public static FaceEdge GetFirstFreeFace(Mesh mesh, int[] meshFaceRow)
        {
            FaceEdge res = new FaceEdge();
            for (int i = 0; i < mesh.TopologyEdges.Count; i++)
            {
                int[] indexFaces = mesh.TopologyEdges.GetConnectedFaces(i);
                Line line = mesh.TopologyEdges.EdgeLine(i);
                if (indexFaces.Length >= 1)
                {
                    for (int j = 0; j < indexFaces.Length; j++)
                    {
                        if (meshFaceRow[indexFaces[j]] == -1)
                        {
                            res.faceIndex = indexFaces[j];
                            res.topologyEdgeIndex = i;
                            break;
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Returns the first naked edge, by index, whose one face is free and whose midpoint Z is
        /// below tolerance; otherwise both indices stay -1.
        /// </summary>
        public static FaceEdge GetFreeFaceOnTheGround(Mesh mesh, int[] meshFaceRow, double tolerance)
        {
            FaceEdge res = new FaceEdge();
            for (int i = 0; i < mesh.TopologyEdges.Count; i++)
            {
                int[] indexFaces = mesh.TopologyEdges.GetConnectedFaces(i);
                Line line = mesh.TopologyEdges.EdgeLine(i);
                if (indexFaces.Length == 1)
                {
                    if (meshFaceRow[indexFaces[0]] == -1)
                    {
                        if (line.PointAt(0.5).Z < tolerance)
                        {
                            res.faceIndex = indexFaces[0];
                            res.topologyEdgeIndex = i;
                            return res;
                        }
                    }
                }
            }
            return res;
        }

    }
    /// <summary>
    /// The ordered face/edge pairs crossed by one walk, read against the shared mesh.
    /// </summary>
    public class Strip
    {
        Mesh mesh;
        List<FaceEdge> lst_facesEdge;

        public Strip(Mesh arg_mesh)
        {
            mesh = arg_mesh;
            lst_facesEdge = new List<FaceEdge>();
        }

        public void AddFace(FaceEdge arg_faceEdge)
        {
            lst_facesEdge.Add(arg_faceEdge);
        }

        /// <summary>
        /// One line per entry edge, each flipped if it runs against the previous one, so all rungs
        /// point roughly the same way. If the last face has an exit edge, that edge is appended
        /// too, giving one more rung than faces.
        /// </summary>
        public List<Line> GetLines()
        {
            List<Line> res = new List<Line>();

            foreach (FaceEdge fe in lst_facesEdge)
            {

                Line line = mesh.TopologyEdges.EdgeLine(fe.topologyEdgeIndex);
                if (res.Count > 0)
                {
                    if (res[res.Count - 1].Direction * line.Direction < 0)
                    {
                        line.Flip();
                    }
                }
                res.Add(line);
            }
            if (lst_facesEdge.Count - 1 >= 0 && res.Count - 1 >= 0 && lst_facesEdge[lst_facesEdge.Count - 1].nextTopologyEdgeIndex != -1)
            {
                Line line0 = res[res.Count - 1];
                Line line1 = mesh.TopologyEdges.EdgeLine(lst_facesEdge[lst_facesEdge.Count - 1].nextTopologyEdgeIndex);
                if (line0.Direction * line1.Direction < 0)
                {
                    line1.Flip();
                }
                res.Add(line1);
            }
            return res;
        }
    }
}
