/*
 * Maps points between a triangulated copy of a textured mesh and its texture space. The
 * constructor stores the copy and builds a second mesh with the same faces whose vertices are the
 * texture coordinates, so a face index and barycentric weights found on one mesh are valid on the
 * other. Points go from 3D to UV by blending the hit face's texture coordinates, and from UV back
 * to 3D by searching the UV mesh, which is how the pixel-grid samplers fill the shared positions
 * and normals arrays. The static CopyingUV splits two meshes into matching sections and transfers
 * UVs section by section.
 */
using ELDEREX;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ELDEREX
{
    public class ColoringUVMesh
    {
        /// <summary>
        /// Private triangulated copy; every lookup indexes its faces and its per-vertex texture
        /// coordinates.
        /// </summary>
        Mesh meshFrom;
        /// <summary>
        /// Same faces as meshFrom with vertices moved to (u, v, 0); it stays a plain 3D copy when
        /// the source has no texture coordinates.
        /// </summary>
        Mesh meshUV;

        /// <summary>
        /// Filled by CenterPoints or CornerPoints; null until one of them runs.
        /// </summary>
        public Point3d[] positions;
        public Vector3d[] normals;

        public ColoringUVMesh(Mesh arg_mesh)
        {
            // Duplicating keeps the caller's mesh unchanged, and triangulating means each face has
            // only corners A, B, C, so the three weights in MeshPoint.T cover the whole face.
            meshFrom = arg_mesh.DuplicateMesh();
            meshFrom.Faces.ConvertQuadsToTriangles();

            // NormalAt in the grid samplers needs one normal per vertex, so a missing or short
            // normal list is rebuilt.
            if (meshFrom.Normals == null || meshFrom.Normals.Count < meshFrom.Vertices.Count)
            {
                meshFrom.RebuildNormals();
            }

            meshUV = CalculateUVMesh(meshFrom, 1, 1);

            positions = null;
            normals = null;
        }

        public Point3d GetUVPoint(Point3d arg_point3d, double maxDistance) 
        {
            // Faces are triangles, so T[0], T[1], T[2] weight corners A, B, C and sum to one.
            MeshPoint meshPoint = meshFrom.ClosestMeshPoint(arg_point3d, maxDistance);
            Point3d res = Point3d.Unset;

            if (meshPoint != null)
            {
                int indexA = meshFrom.Faces[meshPoint.FaceIndex].A;
                int indexB = meshFrom.Faces[meshPoint.FaceIndex].B;
                int indexC = meshFrom.Faces[meshPoint.FaceIndex].C;

                Point3d vertexA = new Point3f((float)meshFrom.TextureCoordinates[indexA].X, (float)meshFrom.TextureCoordinates[indexA].Y, 0);
                Point3d vertexB = new Point3f((float)meshFrom.TextureCoordinates[indexB].X, (float)meshFrom.TextureCoordinates[indexB].Y, 0);
                Point3d vertexC = new Point3f((float)meshFrom.TextureCoordinates[indexC].X, (float)meshFrom.TextureCoordinates[indexC].Y, 0);

                // Barycentric blend: with weights (0.5, 0.5, 0) and corner UVs (0,0) and (1,0),
                // the result is (0.5, 0, 0).
                res = vertexA * meshPoint.T[0] + vertexB * meshPoint.T[1] + vertexC * meshPoint.T[2];
            }
            else 
            {
                // A null MeshPoint means no face lies within maxDistance, and the exception is
                // thrown instead of returning Unset.
                throw new Exception("Point =" + arg_point3d.ToString() + " is to far from mesh, augment the distance in order to be able to find a point");
            }

            return res;
        }

        public Point2f GetUVPoint2f(Point3d arg_point3d, double maxDistance)
        {
            // Same lookup as GetUVPoint, but it returns the two-dimensional point type that mesh
            // texture coordinate lists store.
            MeshPoint meshPoint = meshFrom.ClosestMeshPoint(arg_point3d, maxDistance);
            Point2f res = Point2f.Unset;

            if (meshPoint != null)
            {
                int indexA = meshFrom.Faces[meshPoint.FaceIndex].A;
                int indexB = meshFrom.Faces[meshPoint.FaceIndex].B;
                int indexC = meshFrom.Faces[meshPoint.FaceIndex].C;

                Point2f vertexA = new Point2f((float)meshFrom.TextureCoordinates[indexA].X, (float)meshFrom.TextureCoordinates[indexA].Y);
                Point2f vertexB = new Point2f((float)meshFrom.TextureCoordinates[indexB].X, (float)meshFrom.TextureCoordinates[indexB].Y);
                Point2f vertexC = new Point2f((float)meshFrom.TextureCoordinates[indexC].X, (float)meshFrom.TextureCoordinates[indexC].Y);

                res = new Point2f(vertexA.X * meshPoint.T[0] + vertexB.X * meshPoint.T[1] + vertexC.X * meshPoint.T[2],
                                    vertexA.Y * meshPoint.T[0] + vertexB.Y * meshPoint.T[1] + vertexC.Y * meshPoint.T[2]);
            }
            else
            {
                throw new Exception("Point =" + arg_point3d.ToString() + " is to far from mesh, augment the distance in order to be able to find a point");
            }

            return res;
        }
        
        /// <summary>
        /// Gives every vertex of a copy of MeshTo the UV of its closest point on this mesh, one
        /// coordinate per vertex in vertex order, replacing any coordinates it had.
        /// </summary>
        public Mesh CopyUVtoAnotherMesh(Mesh MeshTo)
        {
            Mesh clonMesh = MeshTo.DuplicateMesh();
            List<Point2f> lst = new List<Point2f>();

            foreach (Point3f p in MeshTo.Vertices) 
            {
                Point3d p3 = p;
                // A maximum distance of 0 makes RhinoCommon ignore the bound, so every vertex gets
                // a UV however far it lies from the source.
                lst.Add(GetUVPoint2f(p3, 0));
            }

            clonMesh.TextureCoordinates.Clear();
            clonMesh.TextureCoordinates.AddRange(lst.ToArray());
            return clonMesh;

        }

        /// <summary>
        /// The whole call fails on the first point out of range, because GetUVPoint2f throws.
        /// </summary>
        public List<Point2f> GetUVPoint2s(List<Point3d> arg_lst_point3d, double maxDistance)
        {
            List<Point2f> lst_res = new List<Point2f>();
            foreach (Point3d p in arg_lst_point3d) 
            {
                lst_res.Add(GetUVPoint2f(p,maxDistance));
            }
            return lst_res;
        }

        public List<Point3d> GetUVPoint(List<Point3d> arg_lst_point3d, double maxDistance)
        {
            List<Point3d> lst_res = new List<Point3d>();
            foreach (Point3d p in arg_lst_point3d)
            {
                lst_res.Add(GetUVPoint(p, maxDistance));
            }
            return lst_res;
        }

        /// <summary>
        /// Returns a copy so changes made by the caller do not reach the mesh the samplers search.
        /// </summary>
        public Mesh GetUVMesh() 
        {
            return meshUV.DuplicateMesh();
        }

        /// <summary>
        /// Stores the grid in positions and normals, replacing earlier results.
        /// </summary>
        public void CenterPoints(int bitmapWidthInPixels) 
        {
            Tuple<Point3d[], Vector3d[]> res = GetCenterPoints(bitmapWidthInPixels);
            positions = res.Item1;
            normals = res.Item2;
        }

        public Tuple<Point3d[], Vector3d[]> GetCenterPoints(int bitmapWidthInPixels)
        {
            // One entry per pixel in row-major order: pixel (i, j) is stored at j * width + i.
            Point3d[] tab_points3D = new Point3d[bitmapWidthInPixels * bitmapWidthInPixels];
            Vector3d[] tab_normals = new Vector3d[bitmapWidthInPixels * bitmapWidthInPixels];

            // For width 4, dxdy is 0.25 and pixel centres fall at 0.125, 0.375, 0.625 and 0.875.
            double dxdy = 1.0 / (bitmapWidthInPixels);

            // Rows run in parallel; each iteration writes only its own row slice, so no locking is
            // needed.
            Parallel.For(0, bitmapWidthInPixels, (j) =>
            {
                // Row j counts from the top, so with width 4 row 0 samples v = 0.875, matching
                // image rows stored top down.
                double valueY = (bitmapWidthInPixels - 1 - j) * dxdy + dxdy / 2.0;
                for (int i = 0; i < bitmapWidthInPixels; i++)
                {
                    double valueX = (i * dxdy) + dxdy / 2.0;
                    Point3d p3 = new Point3d(valueX, valueY, 0);
                    // Search radius 1 in UV space; the MeshPoint found there also locates the
                    // matching spot on meshFrom, because both meshes share face indices and
                    // weights.
                    MeshPoint mp = meshUV.ClosestMeshPoint(p3, 1);
                    tab_points3D[j * bitmapWidthInPixels + i] = meshFrom.PointAt(mp);
                    tab_normals[j * bitmapWidthInPixels + i] = meshFrom.NormalAt(mp);
                }
            });

            return new Tuple<Point3d[], Vector3d[]>(tab_points3D, tab_normals);
        }

        public void CornerPoints(int bitmapWidthInPixels)
        {
            Tuple<Point3d[], Vector3d[]> res = GetCornerPoints(bitmapWidthInPixels);
            positions = res.Item1;
            normals = res.Item2;
        }

        public Tuple<Point3d[], Vector3d[]> GetCornerPoints(int bitmapWidthInPixels)
        {
            Point3d[] tab_points3D = new Point3d[bitmapWidthInPixels * bitmapWidthInPixels];
            Vector3d[] tab_normals = new Vector3d[bitmapWidthInPixels * bitmapWidthInPixels];

            // Samples pixel corners instead of centres: for width 3, dxdy is 0.5 and the
            // coordinates are 0, 0.5 and 1, reaching both edges of the unit square.
            double dxdy = 1.0 / (bitmapWidthInPixels - 1);

            Parallel.For(0, bitmapWidthInPixels, (j) =>
            {
                double valueY = (bitmapWidthInPixels - 1 - j) * dxdy;
                for (int i = 0; i < bitmapWidthInPixels; i++)
                {
                    double valueX = (i * dxdy);
                    Point3d p3 = new Point3d(valueX, valueY, 0);
                    MeshPoint mp = meshUV.ClosestMeshPoint(p3, 1);
                    tab_points3D[j * bitmapWidthInPixels + i] = meshFrom.PointAt(mp);
                    tab_normals[j * bitmapWidthInPixels + i] = meshFrom.NormalAt(mp);
                }
            });

            return new Tuple<Point3d[], Vector3d[]>(tab_points3D, tab_normals);
        }

        /// <summary>
        /// Writes the texture coordinates into the vertex positions of a copy only when the counts
        /// match one to one; otherwise the copy is returned unchanged.
        /// </summary>
        public Mesh CalculateUVMeshOld(Mesh arg_mesh)
        {
            Mesh clonMesh = arg_mesh.DuplicateMesh();
                        
            if (clonMesh.TextureCoordinates.Count == arg_mesh.Vertices.Count)
            {
                for (int i = 0; i < arg_mesh.Vertices.Count; i++)
                {
                    clonMesh.Vertices[i] = new Point3f((float)clonMesh.TextureCoordinates[i].X, (float)clonMesh.TextureCoordinates[i].Y, 0);
                }
            }
            return clonMesh;
        }

        /// <summary>
        /// The scale factors stretch UV space; the constructor passes 1 and 1, so the UV mesh fills
        /// the unit square that the samplers walk.
        /// </summary>
        public static Mesh CalculateUVMesh(Mesh mesh3d, double scaleX, double scaleY)
        {
            Mesh res = mesh3d.DuplicateMesh();
            
            if (mesh3d.TextureCoordinates.Count > 0)
            {
                Point3d[] array_temp = new Point3d[mesh3d.TextureCoordinates.Count];
                for (int i = 0; i < mesh3d.TextureCoordinates.Count; i++)
                {
                    array_temp[i] = new Point3d(mesh3d.TextureCoordinates[i].X * scaleX, mesh3d.TextureCoordinates[i].Y * scaleY,0);
                }

                // Replacing the vertex list while keeping the faces relies on texture coordinates
                // being indexed like vertices; normals are then recomputed for the flat mesh.
                res.Vertices.Clear();
                res.Vertices.AddVertices(array_temp);
                res.RebuildNormals();
            }
            return res;
        }

        /// <summary>
        /// Splits both meshes into material sections, transfers UVs per section and returns one
        /// mesh per section; target faces without a matching section share one extra mesh whose
        /// vertices all get uvDefault.
        /// </summary>
        public static List<Mesh> CopyingUV(Mesh meshFrom, Mesh meshTo, double distanceMax, Point2f uvDefault)
        {
            int NumOfSectionFrom = 0;
            int[] materialPerFaceFrom = MeshTools.GetMaterialPerFaceGrok(meshFrom, ref NumOfSectionFrom, 1000000);

            // Each target face takes the section of a source face found within distanceMax;
            // negative values mark faces with no match.
            int[] materialPerFaceTo = MeshTools.GetMaterialPerFaceFromAnotherMesh(meshFrom, materialPerFaceFrom, meshTo, distanceMax);

            int maxSectionFrom = NumOfSectionFrom;

            // Unmatched faces are gathered into an extra section numbered NumOfSectionFrom: with
            // three source sections they become section 3, and maxSectionFrom becomes 4.
            for (int index = 0; index < materialPerFaceTo.Length; index++)
            {
                if (materialPerFaceTo[index] < 0)
                {
                    materialPerFaceTo[index] = NumOfSectionFrom;
                    maxSectionFrom = NumOfSectionFrom + 1;
                }
            }

            MeshMultiMaterial mMeshMatFrom = new MeshMultiMaterial(meshFrom, materialPerFaceFrom.ToList<int>(), true, 0.01, 5);
            List<Mesh> lstMeshFrom = mMeshMatFrom.GetSeparateMeshes();

            Mesh meshWhite = meshTo.DuplicateMesh();
            // Target sections start with no texture coordinates, so each result carries only the
            // transferred or default UVs.
            meshWhite.TextureCoordinates.Clear();

            MeshMultiMaterial mMeshMatTo = new MeshMultiMaterial(meshWhite, materialPerFaceTo.ToList<int>(), true, 0.01, 5);
            List<Mesh> lstMeshTo = mMeshMatTo.GetSeparateMeshes();

            List<Mesh> lstMesh_Output = new List<Mesh>();

            for (int index = 0; index < NumOfSectionFrom; index++)
            {
                // Each source section gets its own UV lookup, so a target section only takes UVs
                // from the source section with the same index.
                ColoringUVMesh cUVTo = new ColoringUVMesh(lstMeshFrom[index]);
                lstMesh_Output.Add(cUVTo.CopyUVtoAnotherMesh(lstMeshTo[index]));
            }

            // The extra section exists only if some face was unmatched; every one of its vertices
            // receives uvDefault.
            if (maxSectionFrom > NumOfSectionFrom)
            {
                Mesh meshLast = lstMeshTo[maxSectionFrom - 1];

                Point2f[] arrayTest = new Point2f[meshLast.Vertices.Count];

                for (int index = 0; index < arrayTest.Length; index++)
                {
                    arrayTest[index] = uvDefault;
                }
                meshLast.TextureCoordinates.AddRange(arrayTest);

                lstMesh_Output.Add(meshLast);
            }

            return lstMesh_Output;
        }
    }

    
}
