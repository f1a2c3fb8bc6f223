/*
 * Models one triangular mesh face as a local frame. The corner positions and indices are read from
 * the mesh, and a 3×3 matrix built from the two edge vectors and the unit normal maps the
 * reference triangle u ≥ 0, v ≥ 0, u + v ≤ 1 onto the face; its inverse maps back. The constructor
 * must build that matrix before anything converts between frames, and it then splits the face into
 * a grid of sub-parts whose centers are later tested against a Ribbon to mark coverage. The UV
 * helpers trace a path across the face: vectors given per mesh vertex become UV vectors at the
 * corners, are blended and stepped until the path leaves, and the exit point is then found by the
 * edge intersection routines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Collections;
using Rhino.Display;
using Rhino.Geometry;

namespace ELDEREX
{
    public class Triangle
    {
        #region Public Properties
        /// <summary>
        /// Index of the Face 
        /// </summary>
        public readonly int FaceIndex;
        /// <summary>
        /// One point of the face
        /// </summary>
        public readonly Point3d Point1;
        /// <summary>
        /// One point of the face
        /// </summary>

        public readonly Point3d Point2;
        /// <summary>
        /// One point of the face
        /// </summary>
        public readonly Point3d Point3;

        /// <summary>
        /// Equidistant from all three corners; with Radius it defines a sphere that contains the
        /// face, used as the search region for ribbon segments.
        /// </summary>
        public readonly Point3d CircumCenter;

        /// <summary>
        /// Topology vertex indices, in the order returned by GetTopologicalVertices; Point1 to
        /// Point3 are read from these, and the edge indices below are looked up between them.
        /// </summary>
        public readonly int TopologyIndexVertex1;
        public readonly int TopologyIndexVertex2;
        public readonly int TopologyIndexVertex3;

        /// <summary>
        /// Face vertex indices A, B and C. These, not the topology indices, address per-vertex
        /// arrays such as the mesh normals and the vectors passed to GetNextPointUV.
        /// </summary>
        public readonly int IndexVertex1; 
        public readonly int IndexVertex2; 
        public readonly int IndexVertex3;

        public readonly int EdgeIndex_1_2;
        public readonly int EdgeIndex_1_3;
        public readonly int EdgeIndex_2_3;
        /// <summary>
        /// vector from point1 to point2
        /// </summary>
        public readonly Vector3d Vector_1_2;
        /// <summary>
        /// vector from point1 to point3
        /// </summary>
        public readonly Vector3d Vector_1_3;
        /// <summary>
        /// matrix to convert UV coordinates to 3D coordinates
        /// </summary>
        public Matrix MatrixUV_to_3d;
        /// <summary>
        /// matrix to convert 3D coordinates to UV coordinates
        /// </summary>
        public Matrix Matrix3d_to_UV;
        /// <summary>
        /// Unnormalized cross product of Vector_1_3 and Vector_1_2. Its length is twice the face
        /// area and is the denominator of the barycentric weights in GetUVZcoordinates.
        /// </summary>
        public readonly Vector3d NormalArea;
        /// <summary>
        /// Normal of the face
        /// </summary>
        public readonly Vector3d Normal;

        public readonly BoundingBox boundingBox;

        /// <summary>
        /// Circumradius, the distance from CircumCenter to each corner; divided by the subdivision
        /// level, it gives each sub-part's radius.
        /// </summary>
        public double Radius;
        /// <summary>
        /// Tolerance used when inverting the frame matrix and in the UV boundary tests; it also
        /// scales the margin in MoveAwayUvPoint.
        /// </summary>
        public double Epsilon;

        /// <summary>
        /// Clamped to 1..5 in the constructor, giving between 1 and 25 sub-parts.
        /// </summary>
        private int LevelOfSubdivision;

        /// <summary>
        /// Filled by the constructor with exactly LevelOfSubdivision squared sub-parts, in row
        /// order from v = 0 upward.
        /// </summary>
        public TriangleSubPart[] tab_trianglesSubPart;

        #endregion

        #region Public Constructors
        /// <summary>
        /// Queries the ribbon's segment centers inside a sphere around CircumCenter of radius
        /// Radius plus the ribbon width, then tests every sub-part against every segment returned.
        /// Coverage only ever goes from 0 to 1 here, so calling this for several ribbons
        /// accumulates coverage and never clears it.
        /// </summary>
        public void CalculateRibbonCovering(Ribbon arg_ribbon)
        {
            // Calculate the ribbon part closest to the triangle

            List<RibbonPart> ribbonParts = arg_ribbon.GetClosestRibbonPartCenters(this.CircumCenter, this.Radius + arg_ribbon.Width);
            foreach (TriangleSubPart triangleSubPart in this.tab_trianglesSubPart)
            {

                foreach (RibbonPart ribbonPart in ribbonParts)
                {

                    triangleSubPart.CalculateRibbonCovering(ribbonPart);

                }


            }



        }

        /// <summary>
        /// Returns the centers of sub-parts whose CoverRatio exceeds 0.9, in the order of
        /// tab_trianglesSubPart.
        /// </summary>
        public List<Point3d> GetCoveredPoints()
        {
            //This function will remove a small surface of the triangle
            //Change cover ratio to use all points
            List<Point3d> coveredSparsePoints = new List<Point3d>();
            foreach (TriangleSubPart triangleSubPart in this.tab_trianglesSubPart)
            {
                if (triangleSubPart.CoverRatio > 0.9)
                {
                    coveredSparsePoints.Add(triangleSubPart.Center);
                }
            }

            return coveredSparsePoints;
        }
        /// <summary>
        /// Same selection as GetCoveredPoints, but it keeps ratios below 0.9. Since the covering
        /// step here sets CoverRatio only to 1 and it starts at 0, the two lists split the
        /// sub-parts between them.
        /// </summary>
        public List<Point3d> GetUnCoveredPoints()
        {
            List<Point3d> coveredSparsePoints = new List<Point3d>();
            foreach (TriangleSubPart triangleSubPart in this.tab_trianglesSubPart)
            {
                if (triangleSubPart.CoverRatio < 0.9)
                {
                    coveredSparsePoints.Add(triangleSubPart.Center);
                }
            }

            return coveredSparsePoints;
        }



        /// <summary>
        /// Order matters: the edge vectors and Normal must exist before CalculateMatrix, and the
        /// matrices must exist before the sub-parts, which are placed through GetPoint3dfromUV. The
        /// constructor throws from CalculateMatrix when the frame cannot be inverted, as for a face
        /// with collinear corners.
        /// </summary>
        public Triangle(Mesh arg_mesh, int arg_index_face, double arg_epsilon, int arg_level)
        {

            this.Epsilon = arg_epsilon;
            this.FaceIndex = arg_index_face;
            int[] indexVertices = arg_mesh.Faces.GetTopologicalVertices(arg_index_face);
            this.Point1 = arg_mesh.TopologyVertices[indexVertices[0]];

            this.Point2 = arg_mesh.TopologyVertices[indexVertices[1]];
            this.Point3 = arg_mesh.TopologyVertices[indexVertices[2]];

            this.TopologyIndexVertex1 = indexVertices[0];
            this.TopologyIndexVertex2 = indexVertices[1];
            this.TopologyIndexVertex3 = indexVertices[2];

            this.IndexVertex1 = arg_mesh.Faces[arg_index_face].A;
            this.IndexVertex2 = arg_mesh.Faces[arg_index_face].B;
            this.IndexVertex3 = arg_mesh.Faces[arg_index_face].C;

            this.EdgeIndex_1_2 = arg_mesh.TopologyEdges.GetEdgeIndex(this.TopologyIndexVertex1, this.TopologyIndexVertex2);
            this.EdgeIndex_1_3 = arg_mesh.TopologyEdges.GetEdgeIndex(this.TopologyIndexVertex1, this.TopologyIndexVertex3);
            this.EdgeIndex_2_3 = arg_mesh.TopologyEdges.GetEdgeIndex(this.TopologyIndexVertex2, this.TopologyIndexVertex3);
            // these are the vectors between the points
            this.Vector_1_2 = this.Point2 - this.Point1;
            this.Vector_1_3 = this.Point3 - this.Point1;
            // calculate the cross product of the vectors to get the normal
            this.NormalArea = Vector3d.CrossProduct(Vector_1_3, Vector_1_2);

            // Copied before unitizing so that NormalArea keeps its length. The operand order
            // Vector_1_3 × Vector_1_2 makes it point opposite to the right-hand normal of Point1,
            // Point2, Point3.
            this.Normal = new Vector3d(this.NormalArea);

            // unitize the normal
            this.Normal.Unitize();

            this.boundingBox = new BoundingBox(new List<Point3d>() { Point1, Point2, Point3 });

            this.CircumCenter = MeshToolsMeasure.GetCircumcenter(Point1, Point2, Point3);

            this.Radius = this.CircumCenter.DistanceTo(this.Point1);

            this.CalculateMatrix();

            this.LevelOfSubdivision = Math.Max(1, Math.Min(5, arg_level));

            int numberOfSubdivisions = this.LevelOfSubdivision * this.LevelOfSubdivision; ;

            this.tab_trianglesSubPart = new TriangleSubPart[numberOfSubdivisions];

            // Rows of UV grid points run from v = 0 upward, each with one point fewer than the row
            // below. A lower row of m+1 points yields m upright and m−1 inverted triangles, 2m−1
            // in all, and summing over m = n..1 gives n², which fills the array exactly. For n = 2
            // the rows hold 3, 2 and 1 points, giving 3 + 1 = 4 sub-parts.
            List<List<Point3d>> subssPt = this.GetSubdividedPointsUV(this.LevelOfSubdivision);
            int index = 0;
            for (int k1 = 0; k1 < subssPt.Count - 1; k1++)
            {
                List<Point3d> row1 = subssPt[k1];
                List<Point3d> row2 = subssPt[k1 + 1];

                for (int k = 0; k < row1.Count - 1; k++)
                {
                    // Upright cell: two neighbors on the lower row and the point above the first.
                    // The 3D circumcenter of its mapped corners becomes the sub-part center.
                    this.tab_trianglesSubPart[index] = new TriangleSubPart(MeshToolsMeasure.GetCircumcenter(this.GetPoint3dfromUV(row1[k]), 
                    this.GetPoint3dfromUV(row1[k + 1]), this.GetPoint3dfromUV(row2[k]))
                    , this.Radius / this.LevelOfSubdivision);
                    index++;
                    // Inverted cell between the same two rows; it is skipped for the last k
                    // because the upper row has one point fewer.
                    if (k < row2.Count - 1)
                    {
                        this.tab_trianglesSubPart[index] = new TriangleSubPart(MeshToolsMeasure.GetCircumcenter(this.GetPoint3dfromUV(row1[k + 1]), this.GetPoint3dfromUV(row2[k]),
                            this.GetPoint3dfromUV(row2[k + 1])), this.Radius / this.LevelOfSubdivision);
                        index++;
                    }
                }
            }



        }
        /// <summary>
        /// Builds a triangular lattice in the reference triangle with spacing 1/nSubd. Row j
        /// (counting from 0) sits at v = j/nSubd and holds nSubd−j+1 points at u = 0, 1/nSubd, and
        /// so on. For nSubd = 2 the rows are (0,0),(0.5,0),(1,0); (0,0.5),(0.5,0.5); (0,1).
        /// </summary>
        public List<List<Point3d>> GetSubdividedPointsUV(int nSubd)
        {
            List<List<Point3d>> subdividedPointsUV = new List<List<Point3d>>();

            // from 0 to nSubd


            for (int k1 = nSubd; k1 >= 0; k1--)
            {
                List<Point3d> row = new List<Point3d>();
                for (int k = 0; k <= k1; k++)
                {
                    double v = (double)(nSubd - k1) / (double)nSubd;
                    double u = 0;
                    // Only the top row has k1 = 0; its single point has u = 0.
                    if (k1 > 0)
                    {
                        u = (double)k / (double)nSubd;

                    }
                    row.Add(new Point3d(u, v, 0));
                }
                subdividedPointsUV.Add(row);
            }
            return subdividedPointsUV;


        }

        /// <summary>
        /// Returns parallel lists: index i of both describes sub-part i.
        /// </summary>
        public Tuple<List<Point3d>, List<double>> GetSubPartsCentersWeights()
        {
            List<Point3d> centers = new List<Point3d>();
            List<double> weights = new List<double>();
            foreach (TriangleSubPart triangleSubPart in this.tab_trianglesSubPart)
            {
                centers.Add(triangleSubPart.Center);
                weights.Add(triangleSubPart.CoverRatio);
            }
            return new Tuple<List<Point3d>, List<double>>(centers, weights);

        }
        /// <summary>
        /// The columns are Vector_1_2, Vector_1_3 and Normal, so MatrixUV_to_3d times (u, v, w)
        /// gives u·Vector_1_2 + v·Vector_1_3 + w·Normal, an offset from Point1. The inverse,
        /// Matrix3d_to_UV, turns an offset from Point1 into (u, v) plus a third coordinate that is
        /// the distance along Normal.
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

            // The inversion works in place on a copy, so MatrixUV_to_3d keeps the forward map.
            this.Matrix3d_to_UV = MatrixUV_to_3d.Duplicate();


            // Invert returns false for a matrix that is singular within Epsilon, which happens
            // when the edge vectors are parallel or zero.
            if (!this.Matrix3d_to_UV.Invert(Epsilon))
            {

                throw new Exception("  public Triangle(Mesh arg_mesh, int arg_index_face) : Not possible to invert matrix " + this.MatrixUV_to_3d.ToString());

            }


        }

        #endregion

        // Avoid UV stop vector at the bord of the triangle
        public Point3d MoveAwayUvPoint(Point3d uv)
        {
            // If the point lies within 30·Epsilon of any edge of the reference triangle, it is
            // pulled toward the approximate centroid (0.3333, 0.3333) by 200·Epsilon of the gap.
            // With Epsilon = 0.001, (0.01, 0.5) is within 0.03 of the v axis and moves to about
            // (0.0747, 0.4667).
            Point3d res = uv;
            if (uv.X + uv.Y > 1 - 30 * Epsilon || uv.X < 30 * Epsilon || uv.Y < 30 * Epsilon)
            {

                Point3d uvCenter = new Point3d(0.3333, 0.3333, 0);
                Vector3d vectorFinal = uvCenter - uv;
                res = uv + (uvCenter - uv) * 200 * Epsilon;
            }
            return res;
        }


        /// <summary>
        /// Given a UV point and a UV direction, returns where the ray from the point leaves the
        /// reference triangle. Degenerate cases come first: a near-zero vector returns the point
        /// itself, and a point on an axis moving along it returns the axis end it heads to.
        /// Otherwise the edges v = 0, u = 0 and u + v = 1 are tried in that order, and
        /// Point3d.Unset comes back if none is hit ahead of the point.
        /// </summary>
        public Point3d GetNexPointUV(Point3d uv_point, Vector3d uv_vector)
        {
            double pu = uv_point.X;
            double pv = uv_point.Y;
            double vu = uv_vector.X;
            double vv = uv_vector.Y;
            Point3d point = Point3d.Unset;

            if (vu < Epsilon && vu > -Epsilon && vv < Epsilon && vv > -Epsilon)
            {
                //vector is a point
                point = new Point3d(pu, pv, 0);

            }
            else if (pv < Epsilon && pv > -Epsilon && vv < Epsilon && vv > -Epsilon)
            {
                //point is on the U axis and the vector runs along it
                if (vu > 0)
                {
                    point = new Point3d(1, 0, 0);
                }
                else if (vu < 0)
                {
                    point = new Point3d(0, 0, 0);
                }
                else
                {
                    point = new Point3d(pu, pv, 0);

                }

            }
            else if (pu < Epsilon && pu > -Epsilon && vu < Epsilon && vu > -Epsilon)
            {
                //point is on the V axis and the vector runs along it
                if (vv > 0)
                {
                    point = new Point3d(0, 1, 0);
                }
                else if (vv < 0)
                {
                    point = new Point3d(0, 0, 0);
                }
                else
                {
                    point = new Point3d(pu, pv, 0);

                }

            }
            else if (vu != 0 && pu + pv < 1 + Epsilon && pu + pv > 1 - Epsilon && Math.Abs(vv / vu) < 1 + Epsilon && Math.Abs(vv / vu) > 1 - Epsilon)
            {
                //vector parrallel to the line x+y=1
                if (vv > 0)
                {
                    // On the hypotenuse with |vv/vu| within Epsilon of 1, a positive v component
                    // selects corner (0,1) and a negative one selects (1,0).
                    point = new Point3d(0, 1, 0);
                }
                else if (vv < 0)
                {
                    point = new Point3d(1, 0, 0);
                }
                else
                {
                    point = new Point3d(pu, pv, 0);

                }




            }
            else
            {   // general case
                // Try to intersect with U axis
                // 0 = pv + t*vv
                //=> t = -pv/vv
                // then pu + t*vv >0 and
                //  pu + t*vv <1
                // pu + (-pv/vv)*vv

                point = LineIntersectionU(pu, pv, vu, vv, Epsilon);

                // Each routine signals a miss with Point3d.Unset, so the result is compared
                // against it before the next edge is tried.
                if (point == Point3d.Unset)
                {
                    // point is not found, try to intersect with the v axis
                    point = LineIntersectionV(pu, pv, vu, vv, Epsilon);
                    if (point == Point3d.Unset)
                    {
                        //point is not found, try to intersect with the line x+y=1
                        point = LineIntersectionUV(pu, pv, vu, vv, Epsilon);
                    }
                }

            }
            return point;

        }

        /// <summary>
        /// Intersect U axis
        /// </summary>
        /// <param name="pu">Point u coordinate</param>
        /// <param name="pv">Point v coordinate</param>
        /// <param name="vu">Vector u coordinate</param>
        /// <param name="vv">Vector v coordinate</param>
        /// <param name="Epsilon">Tolerance</param>
        /// <returns>Point of intersection</returns>
        public Point3d LineIntersectionU(double pu, double pv, double vu, double vv, double Epsilon)
        {
            Point3d pointIntersection = Point3d.Unset;

            // Only a direction with negative v reaches v = 0 from inside. t is the ray parameter
            // at the crossing; it must be non-negative, and the hit u must lie in [0, 1]. Example:
            // from (0.2, 0.3) along (0.1, −0.3), t = 1 and newU = 0.3, giving (0.3, 0, 0).
            if (vv < 0)
            {
                // 0 = pv + t*vv
                //=> t = -pv/vv
                // then pu + t*vv >0 and
                //  pu + t*vv <1
                // pu + (-pv/vv)*vv
                double t = -pv / vv;
                double newU = pu + t * vu;
                if (t >= 0 && newU >= 0 && newU <= 1)
                {
                    pointIntersection = new Point3d(newU, 0, 0);
                }

            }
            return pointIntersection;

        }
        /// <summary>
        /// Intersect V axis
        /// </summary>

        /// <param name="pu">Point u coordinate</param>
        /// <param name="pv">Point v coordinate</param>
        /// <param name="vu">Vector u coordinate</param>
        /// <param name="vv">Vector v coordinate</param>
        /// <param name="Epsilon">tolerance</param>
        /// <returns>returns a point or unknown by default</returns>
        public Point3d LineIntersectionV(double pu, double pv, double vu, double vv, double Epsilon)
        {
            Point3d pointIntersection = Point3d.Unset;

            // Mirror of the U-axis case: only a direction with negative u reaches u = 0, and the
            // hit v must lie in [0, 1].
            if (vu < 0)
            {

                double t = -pu / vu;
                double newV = pv + t * vv;
                if (t >= 0 && newV >= 0 && newV <= 1)
                {
                    pointIntersection = new Point3d(0, newV, 0);
                }


            }
            return pointIntersection;
        }
        /// <summary>
        /// Intersects the ray with u + v = 1, which the direction can reach only when vu + vv is
        /// positive. Example: from (0.2, 0.2) along (0.3, 0.3), t = (1 − 0.4) / 0.6 = 1, giving
        /// (0.5, 0.5, 0).
        /// </summary>
        public Point3d LineIntersectionUV(double pu, double pv, double vu, double vv, double Epsilon)
        {
            Point3d pointIntersection = Point3d.Unset;

            if (vu + vv > 0)
            {
                double t = (1.0f - pu - pv) / (vu + vv);
                double newIntersectU = pu + t * vu;
                double newIntersectV = pv + t * vv;
                if (t >= 0 && newIntersectU >= 0 && newIntersectU <= 1 && newIntersectV >= 0 && newIntersectV <= 1)
                {
                    pointIntersection = new Point3d(newIntersectU, newIntersectV, 0);
                }

            }
            return pointIntersection;
        }

        /// <summary>
        /// Converts the vectors at the three face corners into UV vectors, using each corner's mesh
        /// normal as guide, then traces a path. tab_vectorsOnVertice and argMesh.Normals are
        /// indexed by face vertex index, so both must cover IndexVertex1..3. The first UV vector
        /// belongs to Point1, the second to Point2 (u) and the third to Point3 (v).
        /// </summary>
        public Point3d GetNextPointUV(Point3d uvPoint, Vector3d[] tab_vectorsOnVertice, Mesh argMesh,
            out List<Point3d> out_lst_points3d, out Point3d out_lastPoint3D, int nSteps, double stepSize)
        {
            Vector3d uvVector0 = GetVectorUV(tab_vectorsOnVertice[this.IndexVertex1], argMesh.Normals[this.IndexVertex1]);
            Vector3d uvVectorU = GetVectorUV(tab_vectorsOnVertice[this.IndexVertex2], argMesh.Normals[this.IndexVertex2]);
            Vector3d uvVectorV = GetVectorUV(tab_vectorsOnVertice[this.IndexVertex3], argMesh.Normals[this.IndexVertex3]);


            return GetNextPointUV(uvPoint, uvVector0, uvVectorU, uvVectorV, out out_lst_points3d, out out_lastPoint3D, nSteps, stepSize);


        }


        /// <summary>
        /// Explicit Euler steps of length stepSize through a field blended linearly from the corner
        /// vectors with weights 1−u−v, u and v. Each step that stays inside is appended as a 3D
        /// point. The first step that leaves is cut back to the boundary by GetNexPointUV; that
        /// point is appended and stored in last_point3D, and tracing stops.
        /// </summary>
        private Point3d GetNextPointUV(Point3d uvPoint, Vector3d uvVector0, Vector3d uvVectorU, Vector3d uvVectorV, out List<Point3d> out_lst_points3D, out Point3d last_point3D,
            int nSteps, double stepSize)
        {
            out_lst_points3D = new List<Point3d>();
            last_point3D = Point3d.Unset;
            out_lst_points3D.Add(GetPoint3dfromUV(uvPoint));

            Point3d point0 = uvPoint;
            Point3d point = uvPoint;
            Point3d point3DCalcule = Point3d.Unset;

            for (int k = 0; k < nSteps; k++)
            {
                // Whenever this line runs, point equals point0, so the field is sampled at the
                // last accepted position. Example: at (0.2, 0.3) the corner weights are 0.5, 0.2
                // and 0.3.
                point = point0 + (uvVector0 * (1 - point.X - point.Y) + uvVectorU * point.X + uvVectorV * point.Y) * stepSize;
                if (this.IsInside(point))
                {
                    out_lst_points3D.Add(GetPoint3dfromUV(point));

                    point0 = point;
                }
                else
                {
                    // point is outside
                    point3DCalcule = GetNexPointUV(point0, point - point0);
                    // The exit lies on the line of the last step, taken from the last inside
                    // position.
                    last_point3D = GetPoint3dfromUV(point3DCalcule);
                    out_lst_points3D.Add(last_point3D);

                    break;
                }
            }
            // Returns the UV exit point. It returns Point3d.Unset when all nSteps stay inside;
            // with nSteps = 0, only the start point is in the list.
            return point3DCalcule;

        }


        /// <summary>
        /// returns true if the UV point lies inside the triangle
        /// </summary>
        public bool IsInside(Point3d uv)
        {
            // The boundary counts as inside: points on edges and corners pass, with no tolerance.
            bool isInside = true;
            if (uv.X< 0) isInside = false;

            if (uv.X > 1) isInside = false;

            if (uv.Y < 0) isInside = false;

            if (uv.Y > 1) isInside = false;

            if (uv.X + uv.Y < 0) isInside = false;

            if (uv.X + uv.Y > 1) isInside = false;

            return isInside;

        }
        /// <summary>
        /// Same test, widened by Epsilon on every side.
        /// </summary>
        public bool IsInsideEpsilon(Point3d uv)
        {
            bool isInside = true;
            if (uv.X < -this.Epsilon) isInside = false;

            if (uv.X > 1 + this.Epsilon) isInside = false;

            if (uv.Y < -this.Epsilon) isInside = false;

            if (uv.Y > 1 + this.Epsilon) isInside = false;

            if (uv.X + uv.Y < 0-this.Epsilon) isInside = false;

            if (uv.X + uv.Y > 1  + this.Epsilon ) isInside = false;

            return isInside;

        }

        /// <summary>
        /// Same test with a tolerance chosen by the caller; with tolerance = Epsilon it matches
        /// IsInsideEpsilon.
        /// </summary>
        public bool IsInside(Point3d uv, double tolerance)
        {
            bool isInside = true;
            if (uv.X <-tolerance) isInside = false;

            if (uv.X > 1+ tolerance) isInside = false;

            if (uv.Y < -tolerance) isInside = false;

            if (uv.Y > 1+ tolerance) isInside = false;

            if (uv.X + uv.Y < -tolerance) isInside = false;

            if (uv.X + uv.Y > 1 + tolerance) isInside = false;

            return isInside;

        }


        /// <summary>
        /// Barycentric weights from sub-triangle areas. u is the area of the sub-triangle formed
        /// with Point3 and Point1, over the face area, and v the one formed with Point1 and Point2.
        /// Cross-product lengths are unsigned, so a point outside the face still gets positive
        /// weights, with u + v above 1. The clamp and the reduction below pull the result back into
        /// the reference triangle, and any distance off the face plane also adds to these areas.
        /// </summary>
        public Point3d GetUVZcoordinates(Point3d point)
        {
            // barycentric coordinates
            Vector3d v0 = this.Point1 - point;
            Vector3d v1 = this.Point2 - point;
            Vector3d v2 = this.Point3 - point;

            double lengthNormalArea = this.NormalArea.Length;

            double lengthSpinNormalv0 = Vector3d.CrossProduct(v1, v2).Length;
            double lengthSpinNormalv1 = Vector3d.CrossProduct(v2, v0).Length;
            double lengthSpinNormalv2 = Vector3d.CrossProduct(v0, v1).Length;

            double u = lengthSpinNormalv1 / lengthNormalArea;
            double v = lengthSpinNormalv2 / lengthNormalArea;
            double w = lengthSpinNormalv0 / lengthNormalArea;

            u = Tools.Clamp(u, 0, 1);
            v = Tools.Clamp(v, 0, 1);
            if (u + v > 1)
            {
                // The excess over 1 is taken equally from u and v when each exceeds half of it.
                // Example: u = 0.7 and v = 0.5 give deltaOut = 0.2 and the result (0.6, 0.4).
                double deltaOut = u + v - 1;
                if (u > deltaOut / 2 && v > deltaOut / 2)
                {
                    u = u - deltaOut / 2;
                    v = v - deltaOut / 2;
                }
                else if (u > deltaOut)
                {

                    u = u - deltaOut;
                }
                else
                {
                    v = v - deltaOut;
                }
            }

            return new Point3d(u, v, 0);

        }

        /// <summary>
        /// Affine map Point1 + u·Vector_1_2 + v·Vector_1_3. The z coordinate is ignored, and
        /// Point3d.Unset passes through unchanged, so a missed intersection stays detectable.
        /// </summary>
        public Point3d GetPoint3dfromUV(Point3d uv)
        {
            Point3d point3d = Point3d.Unset;
            if (uv != Point3d.Unset)
            {
                point3d = this.Point1 + this.Vector_1_2 * uv.X + this.Vector_1_3 * uv.Y;
            }
            return point3d;
        }
        /// <summary>
        /// For the unit Normal, N × (v × N) equals v minus its component along N, which is the
        /// projection onto the face plane.
        /// </summary>
        public Vector3d ProjectVector(Vector3d vector)
        {
            return Vector3d.CrossProduct(this.Normal, Vector3d.CrossProduct(vector, this.Normal));
        }

        /// <summary>
        /// The result lies in the face plane and is perpendicular to vector × guideVector.
        /// </summary>
        public Vector3d ProjectVector(Vector3d vector, Vector3d guideVector)
        {
            Vector3d vectorGuide = Vector3d.CrossProduct(vector, guideVector);

            return Vector3d.CrossProduct(this.Normal, vectorGuide);
        }

        /// <summary>
        /// Linear part of GetPoint3dfromUV, which maps UV directions without the Point1 offset.
        /// </summary>
        public Vector3d GetVector3dfromVectorUV(Vector3d vector_UV)
        {
            return this.Vector_1_2 * vector_UV.X + this.Vector_1_3 * vector_UV.Y;
        }

        /// <summary>
        /// Projects the vector onto the face plane as ProjectVector does, then converts it with the
        /// inverse frame matrix through Tools.MatrixMultiplyVectorFastNoZ. The projection has no
        /// Normal component, so its third UV coordinate is near zero.
        /// </summary>
        public Vector3d GetVectorUV(Vector3d vector3d)
        {
            Vector3d r3_cross = Vector3d.CrossProduct(vector3d, this.Normal);
            Vector3d cross3r = Vector3d.CrossProduct(this.Normal, r3_cross);
            cross3r = Tools.MatrixMultiplyVectorFastNoZ(this.Matrix3d_to_UV, cross3r);
            return cross3r;


        }

        /// <summary>
        /// The double cross runs in the other order here. With guideVector equal to −Normal the
        /// result is the in-plane projection of vector3d; with guideVector equal to Normal it is
        /// that projection reversed. GetNextPointUV passes the mesh vertex normals as guide.
        /// </summary>
        public Vector3d GetVectorUV(Vector3d vector3d, Vector3d guideVector)
        {
            Vector3d r3_cross = Vector3d.CrossProduct(vector3d, guideVector);
            Vector3d cross3r = Vector3d.CrossProduct(r3_cross, this.Normal);
            cross3r = Tools.MatrixMultiplyVectorFastNoZ(this.Matrix3d_to_UV, cross3r);
            return cross3r;


        }
        /// <summary>
        /// Centroid: the average of the three corners.
        /// </summary>
        public Point3d GetCenter()
        {
            return this.Point1 + this.Vector_1_2 / 3 + this.Vector_1_3 / 3;
        }

        public Plane GetPlane()
        {
            return new Plane(this.Point1, this.Normal);
        }
    }
}
