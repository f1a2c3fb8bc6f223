/*
 * Samples a closed curve at N points and builds an N×N grid of vertices, one for each ordered pair
 * of samples (i,j). Each vertex is the midpoint of the pair, pushed along the fitted plane's Z
 * axis by the supplied distance function: toward +Z when i<j and toward -Z otherwise. Vertex (i,j)
 * is stored at flat index j+i*N, and its texture coordinates are the two unitized curve
 * parameters. The private builders return faces that index into this flat array, and each public
 * getter adds all N*N vertices and then a chosen combination of face sets. The last row or column
 * of faces is stitched back toward index 0, so the surface wraps around just as the closed curve
 * does.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using System.Linq;
using GH_IO.Serialization;

namespace ELDEREX
{
    /// <summary>
    /// Creation of an inscribed square(like) in the input curve, with different parameters.
    /// </summary>
    public class InscribedRectangle
    {
        

        public Curve InitialCurve;
        /// <summary>
        /// Plane fitted through the sampled points; only its ZAxis is read, to set the direction in
        /// which grid vertices are offset.
        /// </summary>
        public Plane CurvePlane;

        

        public double[] paramaters { get; }
        public double[] paramatersUnitized { get; }
        public Point3d[] tab_pointsForMesh { get; }
        public Point3d[] pointsOnCurve;
        public Point3d[,] tab_pointsForMesh2D { get; }
        public Point2f[] tab_UVForMesh { get; } // UV unitized between 0 and 1
        public int NumberOfDivision { get; }

        /// <summary>
        /// Creation of the inscribed rectangle, here we have all the points from the input curve
        /// </summary>
        /// <param name="arg_planar_curve"></param> The input planar curve
        /// <param name="arg_numberOfDivision"></param> The number of subdivision for computation
        public InscribedRectangle(Curve arg_planar_curve, int arg_numberOfDivision, DistanceFunction distanceFunc, double minkowskiOrder = 2)
        {
            if (arg_planar_curve == null || !arg_planar_curve.IsValid || !arg_planar_curve.IsClosed)
            {
                throw new System.ArgumentException("InscribedRectangle : Curve is null or invalid or not closed!");
            }

            InitialCurve = arg_planar_curve.DuplicateCurve();
            NumberOfDivision = arg_numberOfDivision;
            // The returned parameters and pointsOnCurve line up index for index; the grid loops
            // below read indices 0 to NumberOfDivision-1 of both.
            paramaters = arg_planar_curve.DivideByCount(NumberOfDivision, true, out pointsOnCurve);

            paramatersUnitized = new double[paramaters.Length];
            var min = paramaters.Min();
            var max = paramaters.Max();
            // All parameters being equal would make the divisor below zero, so that case throws
            // instead.
            if (max <= min)
            {
                throw new System.ArgumentException("InscribedRectangle : Parameters of curves are the same ");
            }
            for (int i = 0; i < paramaters.Length; i++)
            {
                // This rescales the parameters into [0,1]; for example, with a range of 2 to 6, a
                // parameter of 3 becomes (3-2)/4 = 0.25.
                paramatersUnitized[i] = (paramaters[i] - min) / (max - min);
            }

            //Creation du plan depuis les points du Polyline
            Polyline tmpPolyline = new Polyline(pointsOnCurve);

            CurvePlane = CurveTools.FitPlane(tmpPolyline);

            tab_pointsForMesh = new Point3d[NumberOfDivision * NumberOfDivision];
            tab_pointsForMesh2D = new Point3d[NumberOfDivision, NumberOfDivision];
            tab_UVForMesh = new Point2f[NumberOfDivision * NumberOfDivision];
            for (int i = 0; i < NumberOfDivision; i++)
            {
                for (int j = 0; j < NumberOfDivision; j++)
                {
                    Point3d tmpPoint = (pointsOnCurve[i % NumberOfDivision] + pointsOnCurve[j % NumberOfDivision]) * 0.5;
                    double distance_test = distanceFunc(pointsOnCurve[i], pointsOnCurve[j], minkowskiOrder);

                    // Row i and column j map to a flat index; for example, with N=4, i=2 and j=1
                    // gives index 6.
                    int indexCreationPoint = j + i * NumberOfDivision;
                    tab_UVForMesh[indexCreationPoint] = new Point2f((float)(paramatersUnitized[i]), (float)(paramatersUnitized[j]));

                    // Pairs with i<j go to +Z and all others, including the diagonal i==j, go to
                    // -Z, so the two halves of the grid sit on opposite sides of the plane.
                    if (i < j)
                    {
                        tab_pointsForMesh[indexCreationPoint] = tmpPoint + CurvePlane.ZAxis * distance_test;
                    }
                    else
                    {
                        tab_pointsForMesh[indexCreationPoint] = tmpPoint - CurvePlane.ZAxis * distance_test;
                    }
                }
            }
        }

        

        /// <summary>
        /// Uses only faces whose vertices satisfy row&gt;=column, the side offset toward -Z; every
        /// vertex is added, even those that no face uses.
        /// </summary>
        public Mesh GetMeshUp()
        {
            Mesh returnMesh = new Mesh();
            returnMesh.Vertices.AddVertices(tab_pointsForMesh);
            returnMesh.TextureCoordinates.AddRange(tab_UVForMesh);

            returnMesh.Faces.AddFaces(GetUpQuads());
            returnMesh.Faces.AddFaces(GetUpTris());

            returnMesh.FaceNormals.ComputeFaceNormals();
            returnMesh.Normals.ComputeNormals();

            return returnMesh;
        }

        /// <summary>
        /// Mirror of GetMeshUp, using only the row&lt;=column half, which is offset toward +Z.
        /// </summary>
        public Mesh GetMeshDown()
        {
            Mesh returnMesh = new Mesh();
            returnMesh.Vertices.AddVertices(tab_pointsForMesh);
            returnMesh.TextureCoordinates.AddRange(tab_UVForMesh);

            returnMesh.Faces.AddFaces(GetDownQuads());
            returnMesh.Faces.AddFaces(GetDownTris());

            returnMesh.FaceNormals.ComputeFaceNormals();
            returnMesh.Normals.ComputeNormals();

            return returnMesh;
        }

        /// <summary>
        /// Joins both halves with the strip of quads along the diagonal; the up and down triangles
        /// are left out because each middle quad covers the same cell that those two triangle sets
        /// split between them.
        /// </summary>
        public Mesh GetMeshBothSides()
        {
            Mesh returnMesh = new Mesh();
            returnMesh.Vertices.AddVertices(tab_pointsForMesh);
            returnMesh.TextureCoordinates.AddRange(tab_UVForMesh);

            returnMesh.Faces.AddFaces(GetUpQuads());
            returnMesh.Faces.AddFaces(GetMiddleQuads());
            returnMesh.Faces.AddFaces(GetDownQuads());

            returnMesh.FaceNormals.ComputeFaceNormals();
            returnMesh.Normals.ComputeNormals();

            return returnMesh;
        }

        /// <summary>
        /// Give all the Quads for the surface that is normally up.
        /// </summary>
        private System.Collections.Generic.List<MeshFace> GetUpQuads()
        {
            System.Collections.Generic.List<MeshFace> returnQuads = new System.Collections.Generic.List<MeshFace>();
            //Creation of the faces for the Up surfaces

            {
                int A;
                // Each cell is anchored at (i,j) with j<i and becomes the quad
                // (i,j),(i,j+1),(i+1,j+1),(i+1,j), so every corner stays in the row>=column half.
                for (int i = 1; i < NumberOfDivision; i++)
                {

                    for (int j = 0; j < i; j++)
                    {
                        int A1;
                        int B1;
                        int C;
                        // For the inner rows, A+1+N is less than N*N, so the modulo leaves these
                        // indices unchanged.
                        if (i < NumberOfDivision - 1)
                        {
                            A = j + (i + 0) * NumberOfDivision;
                            A1 = (A + 1) % (NumberOfDivision * NumberOfDivision);
                            B1 = (A + 1 + NumberOfDivision) % (NumberOfDivision * NumberOfDivision);
                            C = (A + NumberOfDivision) % (NumberOfDivision * NumberOfDivision);
                            returnQuads.Add(new MeshFace(A, A1, B1, C));
                        }
                        else
                        {
                            // In the last row, row i+1 would wrap to sample 0, so the quad is
                            // closed against column 0 instead; with N=4 and j=1 this gives
                            // (13,14,8,4), that is (3,1),(3,2),(2,0),(1,0).
                            A = j + (i + 0) * NumberOfDivision;
                            A1 = A + 1;
                            B1 = (j + 1) * NumberOfDivision;
                            C = j * NumberOfDivision;


                            returnQuads.Add(new MeshFace(A, A1, B1, C));
                        }


                    }
                }

            }
            return returnQuads;
        }

        /// <summary>
        /// Give all the Quads for the surface that is normally down.
        /// </summary>
        private System.Collections.Generic.List<MeshFace> GetDownQuads()
        {
            System.Collections.Generic.List<MeshFace> returnQuads = new System.Collections.Generic.List<MeshFace>();

            //Construction down
            {
                int A;

                for (int i = 1; i < NumberOfDivision; i++)
                {

                    for (int j = 0; j < i; j++)
                    {
                        int A1;
                        int B1;
                        int C;
                        int D;
                        if (i < NumberOfDivision - 1)
                        {
                            // The transpose of GetUpQuads: the anchor is row j, column i, so the
                            // cells lie in the row<=column half.
                            A = (i + 0) + j * NumberOfDivision;
                            A1 = (A + 1) % (NumberOfDivision * NumberOfDivision);
                            B1 = (A + 1 + NumberOfDivision) % (NumberOfDivision * NumberOfDivision);
                            C = (A + NumberOfDivision) % (NumberOfDivision * NumberOfDivision);

                            returnQuads.Add(new MeshFace(A, A1, B1, C));
                        }
                        else
                        {
                            // When i=N-1 the first term is 0, so A=j, which is vertex (0,j); with
                            // N=4 and j=1 the face is (1,2,11,7), that is (0,1),(0,2),(2,3),(1,3).
                            A = (i - NumberOfDivision + 1) + (j);
                            A1 = A + 1;
                            C = (i) + j * NumberOfDivision;
                            D = (i) + (j + 1) * NumberOfDivision;

                            returnQuads.Add(new MeshFace(A, A1, D, C));

                        }


                    }
                }
            }
            return returnQuads;
        }

        /// <summary>
        /// Give all the Quads for the middle surface.
        /// </summary>
        private System.Collections.Generic.List<MeshFace> GetMiddleQuads()
        {
            System.Collections.Generic.List<MeshFace> returnQuads = new System.Collections.Generic.List<MeshFace>();
            {
                //Construction middle
                {
                    int A;

                    for (int i = 0; i < NumberOfDivision; i++)
                    {
                        // One quad per diagonal cell, (i,i),(i,i+1),(i+1,i+1),(i+1,i); it bridges
                        // the +Z vertex (i,i+1) and the -Z vertex (i+1,i).
                        int j = i;

                        int A1;
                        int B1;
                        int C;
                        int D;
                        if (i < NumberOfDivision - 1)
                        {
                            A = (i) + j * NumberOfDivision;
                            A1 = (A + 1) % (NumberOfDivision * NumberOfDivision);
                            B1 = (A + 1 + NumberOfDivision) % (NumberOfDivision * NumberOfDivision);
                            C = (A + NumberOfDivision) % (NumberOfDivision * NumberOfDivision);

                            returnQuads.Add(new MeshFace(A, A1, B1, C));
                        }
                        else
                        {
                            // The last diagonal cell wraps to the grid's corners; with N=4 this
                            // gives (15,3,0,12).
                            A = (i) + (j) * NumberOfDivision;

                            B1 = i;
                            C = 0;
                            D = i * NumberOfDivision;

                            returnQuads.Add(new MeshFace(A, B1, C, D));

                        }


                    }
                }
            }

            return returnQuads;
        }

        /// <summary>
        /// Give all the tris for the surface that is normally up.
        /// </summary>
        private System.Collections.Generic.List<MeshFace> GetUpTris()
        {
            System.Collections.Generic.List<MeshFace> returnTris = new System.Collections.Generic.List<MeshFace>();
            //Creation of the tri
            {
                int A;
                for (int i = 0; i < NumberOfDivision; i++)
                {
                    // The triangle (i,i),(i+1,i+1),(i+1,i) fills the row>=column half of each
                    // diagonal cell, which the up quads leave open.
                    int j = i;
                    int B1;
                    int C;
                    if (i < NumberOfDivision - 1)
                    {
                        A = (i) + j * NumberOfDivision;
                        B1 = (A + 1 + NumberOfDivision) % (NumberOfDivision * NumberOfDivision);
                        C = (A + NumberOfDivision) % (NumberOfDivision * NumberOfDivision);
                        returnTris.Add(new MeshFace(A, B1, C));
                    }

                    else
                    {
                        // Wrapped version for the last diagonal cell; with N=4 this gives
                        // (15,0,12).
                        A = (i) + (i) * NumberOfDivision;
                        B1 = 0;
                        C = (i) * NumberOfDivision;
                        returnTris.Add(new MeshFace(A, B1, C));
                    }


                }
            }
            return returnTris;
        }

        /// <summary>
        /// Give all the Tis for the surface that is normally down.
        /// </summary>
        private System.Collections.Generic.List<MeshFace> GetDownTris()
        {
            System.Collections.Generic.List<MeshFace> returnTris = new System.Collections.Generic.List<MeshFace>();
            {
                //Construction down
                {
                    int A;

                    for (int i = 0; i < NumberOfDivision; i++)
                    {
                        int j = i;

                        int A1;
                        int B1;
                        if (i < NumberOfDivision - 1)
                        {
                            // The triangle (i,i),(i,i+1),(i+1,i+1) is the row<=column half of the
                            // same diagonal cell.
                            A = (i) + j * NumberOfDivision;
                            A1 = (A + 1) % (NumberOfDivision * NumberOfDivision);
                            B1 = (A + 1 + NumberOfDivision) % (NumberOfDivision * NumberOfDivision);

                            returnTris.Add(new MeshFace(A, A1, B1));

                        }
                        else
                        {
                            // Wrapped version for the last cell; with N=4 this gives (15,3,0).
                            A = (i) + (j) * NumberOfDivision;

                            A1 = i;
                            B1 = 0;

                            returnTris.Add(new MeshFace(A, A1, B1));

                        }


                    }
                }
            }

            return returnTris;
        }

    }
}
