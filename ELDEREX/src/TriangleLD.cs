/*
 * Models one triangle, either a mesh face or three free points, with an affine UV frame where
 * Point1 is (0,0), Point2 is (1,0) and Point3 is (0,1). The class uses that frame to trace paths
 * across the face, find where they leave it, follow a downhill direction and split the face along
 * cut lines. The constructors fix the points, edge vectors, normal and bounding box, seed
 * per-vertex weights from Z, and then build the UV/3D matrices and the drain direction, so later
 * calls can map between the two spaces. Weights set later recompute DrainDirection, which the
 * drain step methods follow to a boundary point. Cut lines added with AddLine are kept in 3D and
 * in UV, and SplitTriangle turns the UV lines into PartOfTriangle pieces that GetParts and
 * GetContours read back.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
#pragma warning disable CS1591
#pragma warning disable CA1050

namespace ELDEREX
{
    /// <summary>
    /// Weights can be changed through SetWeights or SetWeightsAsZ, which also refresh
    /// DrainDirection. Assigning Weight1..3 directly leaves DrainDirection stale until
    /// CalculateDrainDirection is called.
    /// </summary>
    public class TriangleLD
    {
        #region Attributes
        /// <summary>
        /// Index of the face in the source mesh, or -1 for triangles built from points.
        /// </summary>
        public readonly int FaceIndex;
        public readonly Point3d Point1;
        public readonly Point3d Point2;
        public readonly Point3d Point3;
        /// <summary>
        /// Per-vertex scalar values for Point1..3. They start as the vertices' Z and drive both
        /// DrainDirection and the slope in GetNextPointUsingDrainUV.
        /// </summary>
        public double Weight1;
        public double Weight2;
        public double Weight3;
        /// <summary>
        /// Topology vertex indices, which are used to look up the edge indices. They stay 0 for
        /// point-based triangles.
        /// </summary>
        public readonly int TopologyIndexVertex1;
        public readonly int TopologyIndexVertex2;
        public readonly int TopologyIndexVertex3;
        /// <summary>
        /// Mesh vertex indices from the face's A, B and C, used to index per-vertex lists such as
        /// weights, vectors and mesh normals. They stay 0 for point-based triangles.
        /// </summary>
        public readonly int IndexVertex1;
        public readonly int IndexVertex2;
        public readonly int IndexVertex3;
        /// <summary>
        /// Topology edge indices of the three sides, which SplitTriangle uses to tag edge pieces.
        /// In UV, the side v=0 is side 1-2, u=0 is side 1-3 and u+v=1 is side 2-3.
        /// </summary>
        public readonly int EdgeIndex_1_2;
        public readonly int EdgeIndex_1_3;
        public readonly int EdgeIndex_2_3;
        /// <summary>
        /// Edge vectors from Point1 that serve as the UV axes, so a UV point (u, v) maps to Point1
        /// + u*Vector_1_2 + v*Vector_1_3.
        /// </summary>
        public readonly Vector3d Vector_1_2;
        public readonly Vector3d Vector_1_3;
        /// <summary>
        /// The columns are Vector_1_2, Vector_1_3 and Normal, so a 3D vector a*Vector_1_2 +
        /// b*Vector_1_3 + c*Normal maps to (a, b, c) under the inverse, Matrix3d_to_UV.
        /// </summary>
        public Matrix MatrixUV_to_3d;
        public Matrix Matrix3d_to_UV;
        /// <summary>
        /// Cross product of the edge vectors. Its length is twice the triangle's area, which
        /// GetUVZcoordinates divides by.
        /// </summary>
        public readonly Vector3d NormalArea;
        /// <summary>
        /// Unit normal. Because of the (Vector_1_3 x Vector_1_2) order, a triangle (0,0,0),
        /// (1,0,0), (0,1,0) gets Normal (0,0,-1).
        /// </summary>
        public readonly Vector3d Normal;
        public readonly BoundingBox boundingBox;
        public readonly List<Line> Lines;//Lines on the face
        public readonly List<Line> LinesUV;//Lines in UV on the face
        /// <summary>
        /// Pieces produced by SplitTriangle. Each call appends to this list, so the list is empty
        /// only before the first split.
        /// </summary>
        public readonly List<PartOfTriangle> TrianglesParts;
        /// <summary>
        /// Tolerance for the matrix inversion, the UV edge tests and the near-edge band in
        /// MoveAwayUvPoint.
        /// </summary>
        public double Epsilon;
        /// <summary>
        /// Unit in-plane direction of decreasing weight, or the zero vector when the weights give
        /// the face no tilt.
        /// </summary>
        public Vector3d DrainDirection;
        #endregion
        #region Constructors
        /// <summary>
        /// Reads the face's corners through mesh topology, and only the first three corners are
        /// used. Point1..3 come from topology vertices, while IndexVertex1..3 come from the face's
        /// A, B and C.
        /// </summary>
        public TriangleLD(Mesh arg_mesh, int arg_index_face, double arg_epsilon)
        {
            Epsilon = arg_epsilon;
            FaceIndex = arg_index_face;
            var vertices = arg_mesh.Faces.GetTopologicalVertices(arg_index_face);
            Point1 = arg_mesh.TopologyVertices[vertices[0]];
            Point2 = arg_mesh.TopologyVertices[vertices[1]];
            Point3 = arg_mesh.TopologyVertices[vertices[2]];
            TopologyIndexVertex1 = vertices[0];
            TopologyIndexVertex2 = vertices[1];
            TopologyIndexVertex3 = vertices[2];
            IndexVertex1 = arg_mesh.Faces[arg_index_face].A;
            IndexVertex2 = arg_mesh.Faces[arg_index_face].B;
            IndexVertex3 = arg_mesh.Faces[arg_index_face].C;
            // Looks up each side by its two topology vertices; SplitTriangle attaches these
            // indices to the edge pieces it records.
            EdgeIndex_1_2 = arg_mesh.TopologyEdges.GetEdgeIndex(TopologyIndexVertex1, TopologyIndexVertex2);
            EdgeIndex_1_3 = arg_mesh.TopologyEdges.GetEdgeIndex(TopologyIndexVertex1, TopologyIndexVertex3);
            EdgeIndex_2_3 = arg_mesh.TopologyEdges.GetEdgeIndex(TopologyIndexVertex2, TopologyIndexVertex3);
            Vector_1_2 = Point2 - Point1;
            Vector_1_3 = Point3 - Point1;
            NormalArea = Vector3d.CrossProduct(Vector_1_3, Vector_1_2);
            Normal = new Vector3d(NormalArea);
            Normal.Unitize();
            boundingBox = new BoundingBox(new List<Point3d>() { Point1, Point2, Point3 });
            Lines = new List<Line> { };
            LinesUV = new List<Line> { };
            TrianglesParts = new List<PartOfTriangle>();
            // The weights must exist before MakeCalculations, which computes DrainDirection from
            // them. The direction computed inside SetWeightsAsZ with Epsilon is then recomputed
            // there with a 1e-6 tolerance.
            SetWeightsAsZ(false);
            MakeCalculations();
        }
        /// <summary>
        /// Builds a free triangle. FaceIndex is -1 and the index fields stay 0, so SetWeights, the
        /// mesh overload of GetNextPointUV and GetVectorFromVertorOnVertices read entry 0 of their
        /// lists for all three corners.
        /// </summary>
        public TriangleLD(Point3d arg_pt1, Point3d arg_pt2, Point3d arg_pt3, double arg_epsilon)
        {
            Epsilon = arg_epsilon;
            FaceIndex = -1;
            Point1 = arg_pt1;
            Point2 = arg_pt2;
            Point3 = arg_pt3;
            Vector_1_2 = Point2 - Point1;
            Vector_1_3 = Point3 - Point1;
            NormalArea = Vector3d.CrossProduct(Vector_1_3, Vector_1_2);
            Normal = new Vector3d(NormalArea);
            Normal.Unitize();
            boundingBox = new BoundingBox(new List<Point3d>() { Point1, Point2, Point3 });
            Lines = new List<Line> { };
            LinesUV = new List<Line> { };
            TrianglesParts = new List<PartOfTriangle>();
            SetWeightsAsZ(false);
            MakeCalculations();
        }
        /// <summary>
        /// Takes the normal from the caller instead of the cross product, which sets the
        /// orientation of Normal and of the third matrix column. CalculateMatrix throws if that
        /// normal is zero or lies in the triangle's plane.
        /// </summary>
        public TriangleLD(Point3d arg_pt1, Point3d arg_pt2, Point3d arg_pt3,
            Vector3d arg_normalArea, double arg_epsilon)
        {
            Epsilon = arg_epsilon;
            FaceIndex = -1;
            Point1 = arg_pt1;
            Point2 = arg_pt2;
            Point3 = arg_pt3;
            NormalArea = arg_normalArea;
            Normal = new Vector3d(NormalArea);
            Normal.Unitize();
            Vector_1_2 = Point2 - Point1;
            Vector_1_3 = Point3 - Point1;
            boundingBox = new BoundingBox(new List<Point3d>() { Point1, Point2, Point3 });
            Lines = new List<Line> { };
            LinesUV = new List<Line> { };
            TrianglesParts = new List<PartOfTriangle>();
            SetWeightsAsZ(false);
            MakeCalculations();
        }
        #endregion
        #region Methodes
        /// <summary>
        /// Builds the UV matrices, then recomputes DrainDirection with a fixed 1e-6 tolerance,
        /// replacing the value computed with Epsilon by SetWeightsAsZ.
        /// </summary>
        private void MakeCalculations()
        {
            CalculateMatrix();
            CalculateDrainDirection(1e-6);
        }
        /// <summary>
        /// Fills the UV-to-3D matrix and inverts a copy of it. The inversion fails for collinear
        /// points or a normal lying in the plane, and the constructor then throws.
        /// </summary>
        private void CalculateMatrix()
        {
            MatrixUV_to_3d = new Matrix(3, 3);
            MatrixUV_to_3d[0, 0] = Vector_1_2.X;
            MatrixUV_to_3d[1, 0] = Vector_1_2.Y;
            MatrixUV_to_3d[2, 0] = Vector_1_2.Z;
            MatrixUV_to_3d[0, 1] = Vector_1_3.X;
            MatrixUV_to_3d[1, 1] = Vector_1_3.Y;
            MatrixUV_to_3d[2, 1] = Vector_1_3.Z;
            MatrixUV_to_3d[0, 2] = Normal.X;
            MatrixUV_to_3d[1, 2] = Normal.Y;
            MatrixUV_to_3d[2, 2] = Normal.Z;
            Matrix3d_to_UV = MatrixUV_to_3d.Duplicate();
            if (!Matrix3d_to_UV.Invert(Epsilon))
            {
                throw new Exception("  public TriangleLD(Mesh arg_mesh, int arg_index_face) : Not possible to invert matrix " +
                    MatrixUV_to_3d.ToString());
            }
        }

        

        /// <summary>
        /// Lifts each vertex along Normal by its weight and takes the normal of the lifted
        /// triangle. Crossing that with Normal gives the level line shared by both planes, and
        /// crossing Normal with it again, negated, gives the in-plane downhill direction. Example:
        /// corners (0,0,0), (1,0,0), (0,1,0), Normal (0,0,-1), weights 0, 1, 0. The lifted normal
        /// is (0.707,0,0.707), wrongWayOut is (0,0.707,0) and the result is (-1,0,0), pointing away
        /// from Point2, the heaviest corner.
        /// </summary>
        public void CalculateDrainDirection(double tolerance)
        {
            var ptMoved1 = Point1 + Normal * Weight1;
            var ptMoved2 = Point2 + Normal * Weight2;
            var ptMoved3 = Point3 + Normal * Weight3;
            var movedVector_1_2 = ptMoved2 - ptMoved1;
            var movedVector_1_3 = ptMoved3 - ptMoved1;
            var movedNomral = Vector3d.CrossProduct(movedVector_1_2, movedVector_1_3);
           
            movedNomral.Unitize();
            var drainDirection3d = Vector3d.Zero;
            var wrongWayOut = Vector3d.CrossProduct(movedNomral, Normal);
            // Equal weights do not tilt the lifted plane and make wrongWayOut shorter than the
            // tolerance. The direction then stays the zero vector.
            if (wrongWayOut.Length>tolerance)
            {
                drainDirection3d = - Vector3d.CrossProduct(Normal,wrongWayOut);
            }
            drainDirection3d.Unitize();
            DrainDirection = drainDirection3d;
        }
        /// <summary>
        /// Reads the three corner weights from a per-mesh-vertex list by IndexVertex1..3, so the
        /// list needs an entry for each of those indices. Reverse negates the weights, which turns
        /// DrainDirection uphill. This method uses a 1e-5 tilt tolerance.
        /// </summary>
        public void SetWeights(List<double> lst_weightsPerVertex,bool reverse)
        {
            if (reverse)
            {

                Weight1 = -lst_weightsPerVertex[IndexVertex1];
                Weight2 = -lst_weightsPerVertex[IndexVertex2];
                Weight3 = -lst_weightsPerVertex[IndexVertex3];
            }
            else
            {
                Weight1 = lst_weightsPerVertex[IndexVertex1];
                Weight2 = lst_weightsPerVertex[IndexVertex2];
                Weight3 = lst_weightsPerVertex[IndexVertex3];
            }
            CalculateDrainDirection(1e-5);
        }
        /// <summary>
        /// Uses the corners' world Z as weights, so DrainDirection points toward lower Z within the
        /// face's plane. Reverse makes it point up the slope instead.
        /// </summary>
        public void SetWeightsAsZ(bool reverse)
        {
            double multVector = 1;
            if (reverse) { multVector = -1.0;}
            Weight1 = Point1.Z * multVector;
            Weight2 = Point2.Z * multVector;
            Weight3 = Point3.Z * multVector;
            CalculateDrainDirection(Epsilon);
        }
        /// <summary>
        /// Gets the drain direction in UV coordinates based on its 3D vector coordinates.
        /// </summary>  
      
        public Vector3d GetDrainDirectionUV()
        {
            // For an in-plane vector, the Normal component of the mapped vector is near zero,
            // leaving the UV direction in X and Y.
            return Tools.MatrixMultiplyVectorFastNoZ(Matrix3d_to_UV, DrainDirection); 
           
        }
        
        /// <summary>
        /// Interpolates a per-vertex vector field at a UV point. Each vertex vector is brought into
        /// the triangle's plane by ProjectVector, with the mesh vertex normal as guide, then
        /// blended linearly by ptUVZ.X toward Point2 and ptUVZ.Y toward Point3. It needs mesh
        /// normals and an array indexed by mesh vertex index, and it returns a 3D vector.
        /// </summary>
        public Vector3d GetVectorFromVertorOnVertices(Vector3d[] tab_vectorOnVertices, Point3d ptUVZ, Mesh arg_mesh)
        {
            var vectorOnVertex1 = ProjectVector(tab_vectorOnVertices[IndexVertex1], arg_mesh.Normals[IndexVertex1]);
            var vectorOnVertex2 = ProjectVector(tab_vectorOnVertices[IndexVertex2], arg_mesh.Normals[IndexVertex2]);
            var vectorOnVertex3 = ProjectVector(tab_vectorOnVertices[IndexVertex3], arg_mesh.Normals[IndexVertex3]);
            return vectorOnVertex1 + (vectorOnVertex2 - vectorOnVertex1) * ptUVZ.X + (vectorOnVertex3 - vectorOnVertex1) * ptUVZ.Y;
        }

        /// <summary>
        /// Moves the UV point away from UV edges to prevent precision errors or translation errors on 2d.
        /// </summary>

        public Point3d MoveAwayUvPoint(Point3d uv)
        {
            Point3d outPoint = uv;
            // Triggers when the point is within 30*Epsilon of any of the sides u=0, v=0 or u+v=1.
            if (uv.X + uv.Y > 1 - 30 * Epsilon || uv.X < 30 * Epsilon || uv.Y < 30 * Epsilon)
            {

                var centerUV = new Point3d(0.3333, 0.3333, 0);
                // Pulls the point toward the approximate centroid by a fraction 200*Epsilon of the
                // gap. Example with Epsilon 1e-4: (0.001, 0.5) becomes about (0.0076, 0.4967),
                // which lies outside the 0.003 band.
                outPoint = uv + (centerUV - uv) * 200* Epsilon;

            }
            return outPoint;
        }
        /// <summary>
        /// If the vector slips through one of the edges, the function returns a point on the edge. Otherwise it returns a Point3d.Unset
        /// </summary>
        /// <param name="uv_point"></param>
        /// <param name="uv_vector"></param>
        /// <returns></returns>
        public Point3d GetNexPointUV(Point3d uv_point, Vector3d uv_vector)
        {

            double x0 = uv_point.X;
            double y0 = uv_point.Y;
            double dx = uv_vector.X;
            double dy = uv_vector.Y;
            Point3d outUV = Point3d.Unset;

            // The cases are checked in order. A near-zero direction returns the start, a start
            // lying on a side and moving along it returns the corner it heads toward, and any
            // other ray is cast against the sides v=0, u=0 and u+v=1 in turn, with the first hit
            // winning.
            if (dx < Epsilon && dx > -Epsilon && dy < Epsilon && dy > -Epsilon)
            {
                outUV = new Point3d(x0, y0, 0);
            }
            else if (y0 < Epsilon && y0 > -Epsilon && dy < Epsilon && dy > -Epsilon)
            {

                // Along v=0, positive u reaches corner (1,0) and negative u reaches the origin.
                if (dx > 0)
                {
                    outUV = new Point3d(1, 0, 0);
                }
                else if (dx < 0)
                {
                    outUV = new Point3d(0, 0, 0);
                }
                else
                {
                    outUV = new Point3d(x0, y0, 0);

                }
            }
            else if (x0 < Epsilon && x0 > -Epsilon && dx < Epsilon && dx > -Epsilon)
            {
                if (dy > 0)
                {
                    outUV = new Point3d(0, 1, 0);
                }
                else if (dy < 0)
                {
                    outUV = new Point3d(0, 0, 0);
                }
                else
                {
                    outUV = new Point3d(x0, y0, 0);

                }
            }

            else if (dx != 0 && x0 + y0 < 1 +Epsilon && x0 + y0 > 1 -Epsilon && Math.Abs(dy/dx) < 1 + Epsilon && Math.Abs(dy/dx) > 1 - Epsilon)
            {
                if (dy > 0)
                {
                    outUV = new Point3d(0, 1, 0);
                }
                else if (dy < 0)
                {
                    outUV = new Point3d(1, 0, 0);
                }
                else
                {
                    outUV = new Point3d(x0, y0, 0);

                }
            }
            else
            {
                // Example: from (0.2, 0.3) with direction (0,-1), LineIntersectionU finds t = 0.3
                // and returns (0.2, 0). If all three tests fail, the result stays Point3d.Unset.
                outUV = LineIntersectionU(x0, y0, dx, dy, Epsilon);
                if (outUV == Point3d.Unset)
                {
                    outUV = LineIntersectionV(x0, y0, dx, dy, Epsilon);

                    if (outUV == Point3d.Unset)
                    {
                        outUV = LineIntersectionUV(x0, y0, dx, dy, Epsilon);

                    }
                }


            }
            return outUV;
        }
        /// <summary>
        /// Intersects the ray with the side v=0. Only a direction with negative v can reach it
        /// going forward. The hit needs t &gt;= 0 and u in [0,1].
        /// </summary>
        public Point3d LineIntersectionU(double pu, double pv, double vu, double vv, double Epsilon)
        {
            Point3d intersection = Point3d.Unset;
            if (vv < 0)
            {
                double t = -pv / vv;
                double u = pu + t * vu;

                if (t >= 0 && u >= 0 && u <= 1)
                {
                    intersection = new Point3d(u, 0, 0);


                }


            }

            return intersection;
        }

        /// <summary>
        /// Same test for the side u=0, which needs a negative u component. Example: from (0.2, 0.3)
        /// with (-1, 0.5), t = 0.2 and v = 0.4, giving (0, 0.4).
        /// </summary>
        public Point3d LineIntersectionV(double pu, double pv, double vu, double vv, double Epsilon)
        {
            Point3d intersection = Point3d.Unset;
            if (vu < 0)
            {
                double t = -pu / vu;

                double v = pv + t * vv;
                if (t >= 0 && v >= 0 && v <= 1)
                {

                    intersection = new Point3d(0, v, 0);
                }
            }

            return intersection;
        }

        /// <summary>
        /// Intersects the ray with the side u+v=1, which is reachable going forward only when u+v
        /// grows along the ray. Example: from (0.2, 0.3) with (1, 1), t = 0.5/2 = 0.25, giving
        /// (0.45, 0.55). A start already on that side gives t = 0 and returns the start.
        /// </summary>
        public Point3d LineIntersectionUV(double pu, double pv, double vu, double vv, double Epsilon)
        {
            Point3d intersection = Point3d.Unset;
            if (vu + vv > 0)
            {
                double t = (1 - pu - pv) / (vu + vv);

                double u = pu + t * vu;
                double v = pv + t * vv;
                if (t >= 0 && u >= 0 && u <= 1 && v >= 0 && v <= 1)
                {
                    intersection = new Point3d(u, v, 0);
                }
            }

            return intersection;
        }

        /// <summary>
        /// Converts the three per-vertex 3D vectors to UV with GetVectorUV, using mesh vertex
        /// normals as guides, then traces the field with the stepping overload. The arrays are
        /// indexed by mesh vertex index, so argMesh must be the mesh this face came from.
        /// </summary>
        public Point3d GetNextPointUV(Point3d uvPoint, Vector3d[] tab_vectorsOnVertice, Mesh argMesh, out List<Point3d> out_lst_points3d, out Point3d out_lastPoint3D, int nSteps, double stepSize)
        {
         
            // Throws when the mesh's Normals list is null.
            if (argMesh.Normals == null || argMesh.Normals.Count < argMesh.Normals.Count)
            {
                throw new Exception("ELDEREX: MeshCutter: Point3d GetNextPointUV " +
                    "Mesh has no normals");
            }
            // vector1 belongs to Point1 at UV (0,0), vector2 to Point2 at (1,0) and vector3 to
            // Point3 at (0,1), matching the blend weights in the stepping overload.
            var vector1 = GetVectorUV(tab_vectorsOnVertice[IndexVertex1], argMesh.Normals[IndexVertex1]);
            var vector2 = GetVectorUV(tab_vectorsOnVertice[IndexVertex2], argMesh.Normals[IndexVertex2]);
            var vector3 = GetVectorUV(tab_vectorsOnVertice[IndexVertex3], argMesh.Normals[IndexVertex3]);
            return GetNextPointUV(uvPoint, vector1, vector2, vector3, out out_lst_points3d, out out_lastPoint3D, nSteps, stepSize);
        }
        /// <summary>
        /// Gets the next UV point based on the UV vectors of the three vertices
        /// </summary>
        /// <param name="uvPoint"></param>
        /// <param name="uvVector0"></param>
        /// <param name="uvVectorU"></param>
        /// <param name="uvVectorV"></param>
        /// <param name="out_lst_points3D"></param>
        /// <param name="last_point3D"></param>
        /// <param name="nSteps"></param>
        /// <param name="stepSize"></param>
        /// <returns></returns>

        Point3d GetNextPointUV(Point3d uvPoint, Vector3d uvVector0, Vector3d uvVectorU, Vector3d uvVectorV,
            out List<Point3d> out_lst_points3D, out Point3d last_point3D, int nSteps,
            double stepSize)
        {
            // Explicit stepping: the output list starts with the 3D start point and gains one
            // point per step that stays inside the closed triangle. When all nSteps steps stay
            // inside, the method returns Point3d.Unset and last_point3D stays Unset; otherwise it
            // returns the UV exit point.
            out_lst_points3D = new List<Point3d>();
            last_point3D = Point3d.Unset;
            out_lst_points3D.Add(GetPoint3dfromUV(uvPoint));

            var uv1 = uvPoint;
            var uv2 = uvPoint;
            var outUV = Point3d.Unset;
            for (int i = 0; i < nSteps; i++)
            {
                // Blends the vertex vectors with barycentric weights (1-u-v, u, v) at the current
                // point. uv2 equals uv1 here, because it was either accepted on the previous step
                // or is still the start.
                uv2 = uv1 + (uvVector0 * (1 - uv2.X - uv2.Y) + uvVectorU * uv2.X + uvVectorV * uv2.Y) * stepSize;


                if (IsInside(uv2))
                {
                    out_lst_points3D.Add(GetPoint3dfromUV(uv2));
                    uv1 = uv2;
                }
                else
                {
                    // The step left the triangle, so the exit is found by casting from the last
                    // inside point along the step. Example with stepSize 0.1 and a constant field
                    // (1,0) from (0.5, 0.25): u = 0.6 and 0.7 are kept, u = 0.8 gives u+v = 1.05,
                    // and LineIntersectionU and LineIntersectionV find nothing, so
                    // LineIntersectionUV returns about (0.75, 0.25). An Unset exit gives an Unset
                    // last_point3D.
                    outUV = GetNexPointUV(uv1, (uv2 - uv1));
                    last_point3D = GetPoint3dfromUV(outUV);
                    out_lst_points3D.Add(last_point3D);
                    break;

                }

            }

            return outUV;
        }
        /// <summary>
        /// Closed test for the unit UV triangle, where points on a side count as inside.
        /// </summary>
        public bool IsInside(Point3d uv)
        {
            bool inside = true;
            if (uv.X< 0) { return false; }
            if (uv.X > 1) { return false; }
            if (uv.Y < 0) { return false; }
            if (uv.Y > 1) { return false; }
            if (uv.X + uv.Y < 0) { return false; };
            if (uv.X + uv.Y > 1) { return false; };
        
            return inside;
        }
        /// <summary>
        /// Same test widened by Epsilon on every side, so points that rounding pushed slightly
        /// outside are still accepted.
        /// </summary>
        public bool IsInsideEpsilon(Point3d uv)
        {
            bool inside = true;
            if (uv.X < -Epsilon) { return false; }
            if (uv.X > 1+ Epsilon) { return false; }
            if (uv.Y < -Epsilon) { return false; }
            if (uv.Y > 1+Epsilon) { return false; }
            if (uv.X + uv.Y < -Epsilon) { return false; };
            if (uv.X + uv.Y > 1 + Epsilon) { return false; };

            return inside;
        }
        /// <summary>
        /// Same as IsInsideEpsilon, but with a tolerance given by the caller.
        /// </summary>
        public bool IsInside(Point3d uv,double tolerance)
        {
            bool inside = true;
            if (uv.X < -tolerance) { return false; }
            if (uv.X > 1 + tolerance) { return false; }
            if (uv.Y < -tolerance) { return false; }
            if (uv.Y > 1 +tolerance) { return false; }
            if (uv.X + uv.Y < -tolerance) { return false; };
            if (uv.X + uv.Y > 1 + tolerance) { return false; };

       
            return inside;
        }
        ///<summary>
        /// Method to find next UV point with a Box logic, not in triangle
        /// It has problems more work to do
        ///</summary>
        [Obsolete]
        public Point3d GetNexPointUVObsolete(Point3d uv_point, Vector3d uv_vector)
        {

            // Coordinates and direction of the vector
            double x0 = uv_point.X;
            double y0 = uv_point.Y;
            double dx = uv_vector.X;
            double dy = uv_vector.Y;

            // Compute t1 for each boundary of the unit cube
            Interval t1 = new Interval(double.MinValue, double.MaxValue);
            if (dx != 0)
            {
                t1 = new Interval(-x0 / dx, (1 - x0) / dx);
            }


            Interval t2 = new Interval(double.MinValue, double.MaxValue);
            if (dy != 0)
            {
                t2 = new Interval(-y0 / dy, (1 - y0) / dy);
            }

            Interval t3 = new Interval(double.MinValue, double.MaxValue);
            // Compute t3 for the boundary where x + y = 1
            if ((dx + dy) != 0)
            {
                t3 = new Interval(-(x0 + y0) / (dx + dy), (1 - (x0 + y0)) / (dx + dy));
            };

            t1.MakeIncreasing();
            t2.MakeIncreasing();
            t3.MakeIncreasing();

            var interval12 = Interval.FromIntersection(t1, t2);

            var interval123 = Interval.FromIntersection(interval12, new Interval(0, double.MaxValue));
            interval123 = Interval.FromIntersection(interval123, t3);

            Point3d outPoint;
            if (interval123.IsValid == true)
            {
                outPoint = new Point3d(x0 + dx * interval123.T1,
                y0 + dy * interval123.T1, 0);
            }
            else
            {
                outPoint = Point3d.Unset;
            }
            return outPoint;
        }

        /// <summary>
        /// Follows DrainDirection from a UV point to where it leaves the triangle and reports the
        /// downhill slope along the way. For each constraint 0&lt;=u&lt;=1, 0&lt;=v&lt;=1 and
        /// 0&lt;=u+v&lt;=1, the ray parameters that satisfy it form an interval. Intersecting these
        /// with t&gt;=0 gives the allowed range, and its upper end T1 marks the exit.
        /// </summary>
        public Point3d GetNextPointUsingDrainUV(Point3d uv_point, out double slope)
        {

            // Coordinates and direction of the vector
            double x0 = uv_point.X;
            double y0 = uv_point.Y;
            
            var vector = Tools.MatrixMultiplyVectorFastNoZ(Matrix3d_to_UV, DrainDirection);
            double dx = vector.X;
            double dy = vector.Y;
            Point3d outPoint = uv_point;
            // A zero drain direction, as with flat weights, leaves the point unchanged, and the
            // slope ends up 0.
            if (Math.Abs(dx) + Math.Abs(dy) > 0)
            {
                // Compute t1 for each boundary of the unit cube
                Interval t1 = new Interval(double.MinValue, double.MaxValue);
                // A zero component puts no limit on t from that constraint, so its interval spans
                // the whole double range.
                if (dx != 0)
                {
                    t1 = new Interval(-x0 / dx, (1 - x0) / dx);
                }


                Interval t2 = new Interval(double.MinValue, double.MaxValue);
                if (dy != 0)
                {
                    t2 = new Interval(-y0 / dy, (1 - y0) / dy);
                }

                Interval t3 = new Interval(double.MinValue, double.MaxValue);
                // Compute t3 for the boundary where x + y = 1
                if ((dx + dy) != 0)
                {
                    t3 = new Interval(-(x0 + y0) / (dx + dy), (1 - (x0 + y0)) / (dx + dy));
                };

                // Dividing by a negative component reverses an interval's ends, so each interval
                // is flipped to increasing before the intersection.
                t1.MakeIncreasing();
                t2.MakeIncreasing();
                t3.MakeIncreasing();

                var interval12 = Interval.FromIntersection(t1, t2);

                // Example on corners (0,0,0), (1,0,0), (0,1,0) with weights 0, 1, 0 and UV drain
                // (-1,0), starting from (0.5, 0.2). The intervals are [-0.5,0.5], the whole range
                // and [-0.3,0.7]; with t>=0 they give [0,0.5], so the exit is (0, 0.2).
                var interval123 = Interval.FromIntersection(interval12, new Interval(0, double.MaxValue));
                interval123 = Interval.FromIntersection(interval123, t3);

               
                if (interval123.IsValid == true)
                {
                    outPoint = new Point3d(x0 + dx * interval123.T1,
                    y0 + dy * interval123.T1, 0);
                }
                // When the point cannot move forward, it jumps to the corner with the strictly
                // lowest weight. Otherwise, including ties, it goes to Point1's corner (0,0).
                if (interval123.T1 <= Epsilon)
                {
                    if (Weight2 < Weight3 && Weight2 < Weight1)
                    {
                        outPoint.X = 1;
                        outPoint.Y = 0;
                    }
                    else if (Weight3 < Weight1 && Weight3 < Weight2)
                    {
                        outPoint.X = 0;
                        outPoint.Y = 1;
                    }
                    else
                    {
                        outPoint.X = 0;
                        outPoint.Y = 0;
                    }
                }
            }

            // Weights are interpolated linearly over UV, matching the plane through the lifted
            // corners.
            var uv_weight = Weight1 + (Weight2 - Weight1) * uv_point.X + (Weight3 - Weight1) * uv_point.Y;
            var outPointWeight = Weight1 + (Weight2 - Weight1) * outPoint.X + (Weight3 - Weight1) * outPoint.Y;

            slope = 0;
            var distance =  GetPoint3dfromUV(uv_point).DistanceTo(GetPoint3dfromUV(outPoint));
            // The slope is the weight drop per unit of 3D distance and is set only for a real move
            // downhill. In the example above, the weight goes from 0.5 to 0 over a distance of
            // 0.5, so the slope is 1.
            if ( distance > Epsilon && outPointWeight < uv_weight)
            {
                slope = (uv_weight - outPointWeight) / distance;
            }
            return outPoint;
        }

        /// <summary>
        /// Joins the UV segments into curves, merges collinear runs with a 1e-6 tolerance and
        /// rebuilds LinesUV from the resulting polylines, so chains of short pieces become fewer,
        /// longer segments. The local list named Lines holds curves only and leaves the 3D Lines
        /// field untouched, so the two lists no longer match by index afterwards. A joined curve
        /// that is not a polyline is dropped.
        /// </summary>
        public void CleanUV()
        {
            var Lines = new List<Curve>();
            foreach (var line in LinesUV)
            {
                Lines.Add(line.ToNurbsCurve());
            }
            LinesUV.Clear();

            foreach (var curve1 in Curve.JoinCurves(Lines))
            {
                if (curve1.TryGetPolyline(out Polyline polyline))

                {
                    polyline.MergeColinearSegments(1e-6, true);
                    for (int i = 0; i < polyline.Count - 1; i++)
                    {
                        LinesUV.Add(new Line(polyline[i], polyline[i + 1]));
                    }
                }
            }
        }
        /// <summary>
        /// Gets the mesh of the parts of the triangle , outside the parts
        /// </summary>
        /// <returns>A list a mesh</returns>
        public List<Mesh> GetParts()
        {
            // Collects only parts that have a MeshContour, so the count can be lower than
            // TrianglesParts.Count.
            var lstParts = new List<Mesh>();
            foreach (var part in TrianglesParts)
            {
                if (part.MeshContour != null)
                {
                    lstParts.Add(part.MeshContour);
                }
            }
            return lstParts;
        }
        public List<Polyline> GetContours()
        {
            // Unlike GetParts, this returns one contour per part, with no null filter.
            var lstParts = new List<Polyline>();
            foreach (var part in TrianglesParts)
            {
                lstParts.Add(part.Contour);
            }
            return lstParts;
        }


        /// <summary>
        /// With cut lines, the UV lines plus the three UV sides are split into closed regions, and
        /// each region that joins into a polyline becomes a PartOfTriangle whose outline is mapped
        /// to 3D. Without cut lines, the whole triangle becomes one part. In both cases the results
        /// are appended to TrianglesParts.
        /// </summary>
        public void SplitTriangle(double tolerance)
        {
            var edgeUV_1_2 = false;
            var edgeUV_1_3 = false;
            var edgeUV_2_3 = false;
            if (LinesUV.Count > 0)
            {

                var lst_curves = new List<Curve>();
                foreach (Line lineUV in LinesUV)
                {

                    // MeshCutter.IsLineUV classifies each cut line. Kinds 1, 2 and 3 are recorded
                    // as lying on sides 1-2, 1-3 and 2-3, so that edge pieces on those sides are
                    // flagged later.
                    var kind = MeshCutter.IsLineUV(lineUV);
                    if (kind == 1)
                    {
                        edgeUV_1_2 = true;
                    }
                    if (kind == 2)
                    {
                        edgeUV_1_3 = true;
                    }
                    if (kind == 3)
                    {
                        edgeUV_2_3 = true;
                    }
                    lst_curves.Add(lineUV.ToNurbsCurve());

                }
                //Add edge of triangle
                lst_curves.Add(new LineCurve(Point3d.Origin, new Point3d(1, 0, 0)));
                // The sides are added as UV segments: (0,0)-(1,0) is side 1-2, (0,0)-(0,1) is side
                // 1-3 and (0,1)-(1,0) is side 2-3. They close every region against the triangle.
                lst_curves.Add(new LineCurve(Point3d.Origin, new Point3d(0, 1, 0)));
                lst_curves.Add(new LineCurve(new Point3d(0, 1, 0), new Point3d(1, 0, 0)));



                // The regions are built in the world XY plane, which holds the UV points because
                // their Z is 0.
                var regions = Curve.CreateBooleanRegions(lst_curves, Plane.WorldXY, false, tolerance);
                List<Curve> tri_parts = new List<Curve>();
                for (int i = 0; i < regions.RegionCount; i++)
                {
                    var resultantCurvesArray = Curve.JoinCurves(regions.RegionCurves(i));
                    if (resultantCurvesArray != null && resultantCurvesArray.Length > 0)
                    {

                        // Only the first joined curve of a region is used as its outline.
                        tri_parts.Add(resultantCurvesArray[0]);

                        if (resultantCurvesArray[0].TryGetPolyline(out Polyline poly))
                        {

                            // GetPolyline maps each UV point in order, so index i2 in poly and in
                            // polyline picks matching UV and 3D segments.
                            var polyline = GetPolyline(poly);
                            PartOfTriangle part = new PartOfTriangle(polyline);

                            for (int i2 = 0; i2 < poly.Count - 1; i2++)
                            {
                                // The results of MeshCutter.GetIndexPair are used as sets of side
                                // ids. A segment whose two ends share id 1, 2 or 3 is recorded as
                                // a PartOfEdge on that side, carrying its 3D line and whether a
                                // cut line runs along that side.
                                var indexPair1 = MeshCutter.GetIndexPair(poly[i2], tolerance);

                                var indexPair2 = MeshCutter.GetIndexPair(poly[i2 + 1], tolerance);

                                if (indexPair1.Contains(1) && indexPair2.Contains(1))
                                {
                                    part.AddPartOfEdge(new PartOfEdge(EdgeIndex_1_2, new Line(polyline[i2], polyline[i2 + 1]),
                                        edgeUV_1_2));
                                }

                                if (indexPair1.Contains(2) && indexPair2.Contains(2))
                                {
                                    part.AddPartOfEdge(new PartOfEdge(EdgeIndex_1_3, new Line(polyline[i2], polyline[i2 + 1]),
                                        edgeUV_1_3));
                                }

                                if (indexPair1.Contains(3) && indexPair2.Contains(3))
                                {
                                    part.AddPartOfEdge(new PartOfEdge(EdgeIndex_2_3, new Line(polyline[i2], polyline[i2 + 1]),
                                        edgeUV_2_3));
                                }

                            }
                            TrianglesParts.Add(part);
                        }
                    }
                }
            }
            else//No splitting
            {

                // Without cuts, the part is the closed outline Point1, Point2, Point3, Point1 with
                // its three sides, none of them flagged as cut.
                var triangle = new PartOfTriangle(new Polyline(new List<Point3d>()
                    { Point1,Point2,Point3,Point1}));
                triangle.AddPartOfEdge(new PartOfEdge(EdgeIndex_1_2, new Line(Point1, Point2), false));
                triangle.AddPartOfEdge(new PartOfEdge(EdgeIndex_1_3, new Line(Point1, Point3), false));
                triangle.AddPartOfEdge(new PartOfEdge(EdgeIndex_2_3, new Line(Point2, Point3), false));
                TrianglesParts.Add(triangle);


            }
        }

        /// <summary>
        /// Gets UVZ coordinates of a point in 3d plane. There is no correction
        /// of the Z.
        /// </summary>
        /// <param name="point"></param>
        /// <returns>
        /// With either xy or yz or zx coordinates it is possible to calculate
        /// the z
        /// These coordinates will move a 3d triangle on a X_1_2_Y_1_3 
        /// triangle 
        /// </returns>
      
        public Point3d GetUVZcoordinates(Point3d point)
        {
            // Computes barycentric coordinates from area ratios: weight2 is the area of the
            // sub-triangle opposite Point2 over the full area, and weight3 the same for Point3.
            // Example on corners (0,0,0), (1,0,0), (0,1,0) with the point (0.25, 0.5, 0): the
            // cross products have lengths 0.25 and 0.5, giving (0.25, 0.5).
            Vector3d vectorOnPoint;
            Vector3d crossProduct;
            double weight2;
            double weight3;
            vectorOnPoint = Point1 - point;
            var vector2OnPoint = Point2 - point;
            var vector3onPoint = Point3 - point;

            // The lengths are unsigned, so a point outside the triangle still gets positive
            // weights, which the clamps and the correction below keep on the triangle.
            var normalLength = NormalArea.Length;

            //parallelogram area rule
            crossProduct = Vector3d.CrossProduct(vector3onPoint, vectorOnPoint);
            weight2 = crossProduct.Length / normalLength;

            crossProduct = Vector3d.CrossProduct(vectorOnPoint, vector2OnPoint);
            weight3 = crossProduct.Length / normalLength;

            weight2 = Tools.Clamp(weight2, 0, 1);
            weight3 = Tools.Clamp(weight3, 0, 1);

            // If the sum exceeds 1, the excess is removed: split evenly when both weights can take
            // half, otherwise taken from the one that is large enough. Example: 0.7 and 0.5 give
            // an error of 0.2 and become 0.6 and 0.4.
            if (weight2 + weight3 > 1)
            {
                double error = weight2 + weight3 - 1;
                if (weight2 > error / 2 && weight3 > error / 2)
                {
                    weight2 = weight2 - error / 2;
                    weight3 = weight3 - error / 2;
                }
                else if (weight2 > error)
                {
                    weight2 = weight2 - error;
                }
                else { weight3 = weight3 - error; }
            }
            return new Point3d(weight2, weight3, 0);
        }
        /// <summary>
        /// Gives the 3d coordinates of a UVZ point
        /// Distance Z are multiplied
        /// </summary>
        /// <param name="uv"></param>
        /// <returns></returns>
        public Point3d GetPoint3dfromUV(Point3d uv)
        {
            // Affine map from UV to 3D that ignores the UV point's Z and passes Unset through as
            // Unset. Example: (0.25, 0.5) on the triangle above gives (0.25, 0.5, 0).
            var outPoint3d = Point3d.Unset;
            if (uv != Point3d.Unset)
            {
                outPoint3d = Point1 + Vector_1_2 * uv.X + Vector_1_3 * uv.Y;
            };
            return outPoint3d;
        }

        /// <summary>
        /// Projects a vector on the triangle based on its normal
        /// </summary>
        /// <param name="vector"></param>
        /// <returns></returns>
        public Vector3d ProjectVector(Vector3d vector)
        {
            // Equals the vector minus its component along the unit Normal, which is its projection
            // onto the triangle's plane.
            return Vector3d.CrossProduct(Normal, Vector3d.CrossProduct(vector, Normal));
        }

        public Vector3d ProjectVector(Vector3d vector, Vector3d guideVector)
        {
            // Crosses with the guide first, then with Normal. The result is perpendicular to
            // Normal, so it lies in the plane, but it equals the plain projection only when the
            // guide equals Normal.
            var tempVector = Vector3d.CrossProduct(vector, guideVector);
            return Vector3d.CrossProduct(Normal, tempVector);
        }
        /// <summary>
        /// Projects the vector on the plane, the vector has no Z dimenstion
        /// and gives a UV vector without Z dimension
        /// </summary>
        /// <param name="vector_UV"></param>
        /// <returns></returns>
        public Vector3d GetVector3dfromVectorUV(Vector3d vector_UV)
        {
            // Direction counterpart of GetPoint3dfromUV, with no Point1 offset and the UV vector's
            // Z ignored.
            return Vector_1_2 * vector_UV.X + Vector_1_3 * vector_UV.Y;
        }

        /// <summary>
        /// FindsUV space of a vector based on the normal of the triangle
        /// </summary>
        /// <param name="vector3d"></param>
        /// <returns></returns>
        public Vector3d GetVectorUV(Vector3d vector3d)
        {
            // Projects onto the plane as ProjectVector does, then maps the result into UV.
            var tempVector = Vector3d.CrossProduct(vector3d, Normal);
            var vectorUV = Vector3d.CrossProduct(Normal, tempVector);
            vectorUV = Tools.MatrixMultiplyVectorFastNoZ(Matrix3d_to_UV, vectorUV);
            return vectorUV;
        }

        public Vector3d GetVectorUV(Vector3d vector3d, Vector3d guideVector)
        {
            // The order (vector x guide) x Normal is the reverse of ProjectVector(vector,
            // guideVector), so for the same inputs this gives the opposite in-plane direction
            // before the UV mapping.
            var tempVector = Vector3d.CrossProduct(vector3d, guideVector);
            var vectorUV = Vector3d.CrossProduct(tempVector, Normal);
            vectorUV = Tools.MatrixMultiplyVectorFastNoZ(Matrix3d_to_UV, vectorUV);
            return vectorUV;
        }

        /// <returns>
        /// Center of a triangle
        /// </returns>
        public Point3d GetCenter()
        {
            // The centroid is the average of the three corners.
            return Point1 + Vector_1_2 / 3 + Vector_1_3 / 3;
        }

        public Polyline GetPolyline(Polyline polylineUV)
        {
            // Maps each UV point to 3D in order, so the result matches the input index for index;
            // Unset points stay Unset.
            var points = new List<Point3d>();
            foreach (Point3d uvpoint in polylineUV)
            {
                points.Add( GetPoint3dfromUV(uvpoint));
            }
            return new Polyline(points);
        }
        public void AddLine (Line arg_line)
        {
            // Stores the cut in 3D together with its UV image. Endpoints off the triangle are
            // clamped by GetUVZcoordinates, so the UV line may not map back to the 3D line
            // exactly.
            Lines.Add(arg_line);
            LinesUV.Add(new Line(GetUVZcoordinates(arg_line.From), GetUVZcoordinates(arg_line.To)));
            
        }

        /// <summary>
        /// Gets where a Ray collides the triangle, the Ray has no end point
        /// </summary>
        /// <param name="pt1"></param>
        /// <param name="pt2"></param>
        /// <returns></returns>
        public Point3d_UV GetTriangleRayIntersection(Point3d pt1, Point3d pt2)
        {
            // Segment-triangle test in the usual cross-product form, with t measured along q = pt2
            // - pt1, so only hits between pt1 and pt2 (t in [0,1]) produce a point. u and v are
            // the hit's UV coordinates; they are returned but not checked, so the point can lie
            // outside the triangle.
            Vector3d edge1, h, s, q;
            double a, f;
            double u = 0;
            double v = 0;
            q = pt2 - pt1;
            h = Vector3d.CrossProduct(q, Vector_1_3);
            a = Vector3d.Multiply(Vector_1_2, h);
            var outPoint = Point3d.Unset;
            // A near-zero a means the segment is parallel to the plane. The point then stays Unset
            // and u and v stay 0.
            if (Math.Abs(a) > Epsilon)
            {
                f = 1 / a;
                s = pt1 - Point1;
                u = f * Vector3d.Multiply(s, h);
                edge1 = Vector3d.CrossProduct(s, Vector_1_2);
                v = f * Vector3d.Multiply(q, edge1);
                double t = f * Vector3d.Multiply(Vector_1_3, edge1);

                if (t >= 0 && t <= 1)
                {
                    outPoint = pt1 + (q) * t;

                }
            }
            return new Point3d_UV(u, v, outPoint);
        }

        /// <summary>
        /// To update , works but the line sometimes is a little bit out 
        /// </summary>
        /// <param name="triangle1"></param>
        /// <param name="triangle2"></param>
        /// <returns></returns>
        static Line GetIntersectionSimple(TriangleLD triangle1, TriangleLD triangle2)
        {
            // Cuts the three sides of triangle2 with triangle1's plane and forms a line only when
            // exactly two sides hit. The ends lie on triangle1's plane but may fall outside
            // triangle1. A corner of triangle2 lying on the plane can be hit by two sides and give
            // three hits, which returns Line.Unset.
            var outLine = Line.Unset;
            var lst_pointsOfIntersections = new List<Point3d_UV>();
            var Point3d_UV1 = triangle1.GetTriangleRayIntersection(triangle2.Point1, triangle2.Point2);
            if (Point3d_UV1.Point != Point3d.Unset)
            {
                lst_pointsOfIntersections.Add(Point3d_UV1);
            }

            var Point3d_UV2 = triangle1.GetTriangleRayIntersection(triangle2.Point1, triangle2.Point3);
            if (Point3d_UV2.Point != Point3d.Unset)
            {
                lst_pointsOfIntersections.Add(Point3d_UV2);
            }


            var Point3d_UV3 = triangle1.GetTriangleRayIntersection(triangle2.Point2, triangle2.Point3);
            if (Point3d_UV3.Point != Point3d.Unset)
            {
                lst_pointsOfIntersections.Add(Point3d_UV3);
            }

            if (lst_pointsOfIntersections.Count == 2)
            {
                outLine = new Line(lst_pointsOfIntersections[0].Point, lst_pointsOfIntersections[1].Point);
            }
            return outLine;

        }
        /// <summary>
        /// works like a charm
        /// </summary>
        /// <param name="triangle1"></param>
        /// <param name="triangle2"></param>
        /// <returns></returns>
        public static Line GetIntersection(TriangleLD triangle1, TriangleLD triangle2)
        {
            // The bounding-box test comes first. If triangle2's sides give no line against
            // triangle1, the reverse direction is never tried. Otherwise both segments are passed
            // to MeshCutter.GetIntersectionOfTwoColinearLine.
            Line outLine = Line.Unset;

            if (MeshCutter.BoundingBoxClash(triangle1.boundingBox, triangle2.boundingBox))
            {

                var line1 = GetIntersectionSimple(triangle1, triangle2);

                if (line1 != Line.Unset)
                {
                    var line2 = GetIntersectionSimple(triangle2, triangle1);


                    outLine = MeshCutter.GetIntersectionOfTwoColinearLine(line1, line2);
                }
            }
            return outLine;
        }

        public Plane GetPlane()
        {
            // The plane has origin Point1 and z-axis Normal. Its in-plane axes are set by the
            // Plane constructor and are not aligned with the UV axes.
            return new Plane(Point1, Normal);
        }

        /// <summary>
        /// Not the wanted function
        /// </summary>
        /// <param name="arg_line"></param>
        /// <returns></returns>
        public Line GetLineOnTriangleDontWork(Line arg_line)
        {
            //👉 line parameters
            var P = arg_line.From;
            var v = arg_line.Direction;
            //👉 PLANE or Face Equations

            var Q = Point1;
            var uVector = Vector_1_2;
            var wVector = Vector_1_3;
            //👉 Plane Equations
            double A = 0;
            double B = 0;
            double C = 0;
            if (Math.Abs(v.Z) >= 10 * Epsilon)
            {
                if (Math.Abs(uVector.X) > Epsilon && Math.Abs(wVector.X) > Epsilon)
                {
                    A = P.X - Q.X + v.X * Q.Z / v.Z - v.X * P.Z / v.Z;
                    B = uVector.Z * v.X / v.Z - uVector.X;
                    C = wVector.Z * v.X / v.Z - wVector.X;
                }
                else
                {
                    A = P.Y - Q.Y + v.X * Q.Z / v.Z - v.Y * P.Z / v.Z;
                    B = uVector.Z * v.Y / v.Z - uVector.Y;
                    C = wVector.Z * v.Y / v.Z - wVector.Y;
                }
            }
            else if (Math.Abs(v.Y) >= 10 * Epsilon)
            {
                if (Math.Abs(uVector.X) > Epsilon && Math.Abs(wVector.X) > Epsilon)
                {
                    A = P.X - Q.X + v.X * Q.Y / v.Y - v.X * P.Y / v.Y;
                    B = uVector.Y * v.X / v.Y - uVector.X;
                    C = wVector.Y * v.X / v.Y - wVector.X;
                }
                else
                {
                    A = P.Z - Q.Z + v.Z * Q.Y / v.Y - v.Z * P.Y / v.Y;
                    B = uVector.Y * v.Z / v.Y - uVector.Z;
                    C = wVector.Y * v.Z / v.Y - wVector.Z;
                }
            }
            else if (Math.Abs(uVector.Y) > Epsilon || Math.Abs(wVector.Y) > Epsilon)
            {

                A = P.Y - Q.Y + v.Y * Q.X / v.X - v.Y * P.X / v.X;
                B = uVector.X * v.Y / v.X - uVector.Y;
                C = wVector.X * v.Y / v.X - wVector.Y;
            }
            else
            {

                A = P.Z - Q.Z + v.Z * Q.X / v.X - v.Z * P.X / v.X;
                B = uVector.X * v.Z / v.X - uVector.Z;
                C = wVector.X * v.Z / v.X - wVector.Z;
            }

            //1 equation
            //outputs p0 and p1 coordinates
            Point3d ptp0 = Point3d.Unset;
            Point3d ptp1 = Point3d.Unset;
            double t;
            double u;
            double p0, p1;
            if (C != 0)
            {

                p0 = -A / C;
                p1 = -B / C;

                u = 0;
                t = p0 + p1 * u;
                var res0 = u + t;
                u = 1;
                t = p0 + p1 * u;
                var res1 = u + t;

                var interval1 = new Interval(res0, res1);
                var intervalLine = new Interval(0, 1);
                if (Interval.FromIntersection(interval1, intervalLine).IsValid == true)
                {
                    double tMin1 = 0;
                    if (res0 < 0 || res0 > 1)
                    {
                        tMin1 = (0 - res0) / (res1 - res0);
                    }
                    double tMax1 = 1;
                    if (res1 < 0 || res1 > 1)
                    {
                        tMax1 = (1 - res0) / (res1 - res0);
                    }
                    var t1 = p0 + tMin1 * p1;
                    var t2 = p0 + tMax1 * p1;

                    if (t2 < 0)
                    {
                        t2 = 0;
                        tMax1 = -p0 / p1;
                    }
                    ptp0 = Q + tMin1 * uVector + t1 * wVector;
                    ptp1 = Q + tMax1 * uVector + t2 * wVector;

                }
            }
            else
            {


                p0 = -A / B;
                p1 = -C / B;
                u = (0 - p0) / (p1 + 1);

                if (u < 0) u = 0;
                if (u > 1) u = 1;
                t = p0 + u * p1;

                ptp0 = Q + t * uVector + u * wVector;


                u = (1 - p0) / (p1 + 1);

                if (u < 0) u = 0;
                if (u > 1) u = 1;
                t = p0 + u * p1;
                ptp1 = Q + t * uVector + u * wVector;
            }

            var outLine = Line.Unset;
            if (ptp0 != Point3d.Unset && ptp1 != Point3d.Unset)
            {
                outLine = new Line(ptp0, ptp1);
            }
            return outLine;
        }
        #endregion
    }
}
