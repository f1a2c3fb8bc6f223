/*
 * Builds vertex-colored meshes for display, plus a few helpers that turn geometry into meshes.
 * Most coloring methods share one pattern: they duplicate the input, clear the copy's vertex
 * colors, fill one Color per vertex in vertex order, and append that array. The list-driven
 * variants leave the copy uncolored when the value counts do not match the vertex count. The two
 * dual methods instead build a new mesh of unshared sub-quads, one per face corner, colored from a
 * per-vertex list. ColorDualMeshTriangulate always changes the caller's mesh, and BumpMesh changes
 * it when its normals are missing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper;
using Grasshopper.GUI.Gradient;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace ELDEREX
{
    public static partial class MeshTools
    {
        /// <summary>
        /// Splits every face into one quad per corner (corner, next-edge midpoint, face center,
        /// previous-edge midpoint) and paints each quad with its corner vertex's color, so every
        /// original vertex ends up surrounded by a patch of its own color. Original quads stay
        /// quad-based: a triangle yields 3 pieces and a quad yields 4.
        /// </summary>
        public static Mesh ColorDualMeshKeepQuads(Mesh arg_mesh, List<Color> arg_lst_colorsOnVertex)
        {
            // Colors are read by original vertex index, so the list must cover every vertex; extra
            // entries are ignored and a short list gives null rather than an index error.
            if (arg_mesh.Vertices.Count > arg_lst_colorsOnVertex.Count)
            {
                return null;
            }

            // As the loop below counts them, NB_QUAD ends up holding the number of non-quad
            // (triangle) faces and NB_TRIQUAD the number of quads; the sizes below rely on exactly
            // that pairing (3 pieces per triangle, 4 per quad).
            int NB_QUAD = 0;
            int NB_TRIQUAD = 0;

            foreach (MeshFace mf in arg_mesh.Faces)
            {
                if (mf.IsQuad)
                {
                    NB_TRIQUAD++;
                }
                else
                {
                    NB_QUAD++;
                }
            }

            // Each piece owns 4 vertices. Example: 2 triangles and 1 quad give NB_QUAD = 2 and
            // NB_TRIQUAD = 1, so 2*12 + 1*16 = 40 points and 2*3 + 1*4 = 10 faces and colors.
            Point3d[] points = new Point3d[NB_QUAD * 3 * 4 + NB_TRIQUAD * 4 * 4];
            MeshFace[] mface = new MeshFace[NB_QUAD * 3 + NB_TRIQUAD * 4];
            Color[] tab_color = new Color[NB_QUAD * 3 + NB_TRIQUAD * 4];
            // i walks the points array and j walks the face and color arrays; they advance by 12/3
            // for a triangle and 16/4 for a quad, so both stay in step with the sizes above.
            int i = 0;
            int j = 0;

            for (int faceIndex = 0; faceIndex < arg_mesh.Faces.Count; faceIndex++)
            {
                // For each corner the four points are corner, midpoint toward the next corner,
                // face center, midpoint toward the previous corner; using the same next/previous
                // order at every corner keeps all pieces wound the same way as the source face.
                if (arg_mesh.Faces[faceIndex].IsTriangle)
                {
                    points[i] = arg_mesh.Vertices[arg_mesh.Faces[faceIndex].A];
                    points[i + 1] = (Point3d)arg_mesh.Vertices[arg_mesh.Faces[faceIndex].A] * 0.5 + (Point3d)arg_mesh.Vertices[arg_mesh.Faces[faceIndex].B] * 0.5;
                    points[i + 2] = MeshToolsMeasure.FaceCenter(arg_mesh, faceIndex);
                    points[i + 3] = (Point3d)arg_mesh.Vertices[arg_mesh.Faces[faceIndex].A] * 0.5 + (Point3d)arg_mesh.Vertices[arg_mesh.Faces[faceIndex].C] * 0.5;

                    points[i + 4] = arg_mesh.Vertices[arg_mesh.Faces[faceIndex].B];
                    points[i + 5] = (Point3d)arg_mesh.Vertices[arg_mesh.Faces[faceIndex].B] * 0.5 + (Point3d)arg_mesh.Vertices[arg_mesh.Faces[faceIndex].C] * 0.5;
                    points[i + 6] = MeshToolsMeasure.FaceCenter(arg_mesh, faceIndex);
                    points[i + 7] = (Point3d)arg_mesh.Vertices[arg_mesh.Faces[faceIndex].B] * 0.5 + (Point3d)arg_mesh.Vertices[arg_mesh.Faces[faceIndex].A] * 0.5;

                    points[i + 8] = arg_mesh.Vertices[arg_mesh.Faces[faceIndex].C];
                    points[i + 9] = (Point3d)arg_mesh.Vertices[arg_mesh.Faces[faceIndex].C] * 0.5 + (Point3d)arg_mesh.Vertices[arg_mesh.Faces[faceIndex].A] * 0.5;
                    points[i + 10] = MeshToolsMeasure.FaceCenter(arg_mesh, faceIndex);
                    points[i + 11] = (Point3d)arg_mesh.Vertices[arg_mesh.Faces[faceIndex].C] * 0.5 + (Point3d)arg_mesh.Vertices[arg_mesh.Faces[faceIndex].B] * 0.5;

                    // Faces index the points just written, so piece k of this face uses points
                    // i+4k to i+4k+3 and never shares a vertex with another piece.
                    mface[j] = new MeshFace(i, i + 1, i + 2, i + 3);
                    mface[j + 1] = new MeshFace(i + 4, i + 5, i + 6, i + 7);
                    mface[j + 2] = new MeshFace(i + 8, i + 9, i + 10, i + 11);

                    // Piece j gets the color of the corner it was built around, in the same A, B,
                    // C order used for the points.
                    tab_color[j] = arg_lst_colorsOnVertex[arg_mesh.Faces[faceIndex].A];
                    tab_color[j + 1] = arg_lst_colorsOnVertex[arg_mesh.Faces[faceIndex].B];
                    tab_color[j + 2] = arg_lst_colorsOnVertex[arg_mesh.Faces[faceIndex].C];

                    i += 12;
                    j += 3;
                }
                else
                {
                    // Same construction as the triangle branch with a fourth corner D, so the
                    // previous-edge midpoint of A is taken toward D instead of C.
                    points[i] = arg_mesh.Vertices[arg_mesh.Faces[faceIndex].A];
                    points[i + 1] = (Point3d)arg_mesh.Vertices[arg_mesh.Faces[faceIndex].A] * 0.5 + (Point3d)arg_mesh.Vertices[arg_mesh.Faces[faceIndex].B] * 0.5;
                    points[i + 2] = MeshToolsMeasure.FaceCenter(arg_mesh, faceIndex);
                    points[i + 3] = (Point3d)arg_mesh.Vertices[arg_mesh.Faces[faceIndex].A] * 0.5 + (Point3d)arg_mesh.Vertices[arg_mesh.Faces[faceIndex].D] * 0.5;

                    points[i + 4] = arg_mesh.Vertices[arg_mesh.Faces[faceIndex].B];
                    points[i + 5] = (Point3d)arg_mesh.Vertices[arg_mesh.Faces[faceIndex].B] * 0.5 + (Point3d)arg_mesh.Vertices[arg_mesh.Faces[faceIndex].C] * 0.5;
                    points[i + 6] = MeshToolsMeasure.FaceCenter(arg_mesh, faceIndex);
                    points[i + 7] = (Point3d)arg_mesh.Vertices[arg_mesh.Faces[faceIndex].B] * 0.5 + (Point3d)arg_mesh.Vertices[arg_mesh.Faces[faceIndex].A] * 0.5;

                    points[i + 8] = arg_mesh.Vertices[arg_mesh.Faces[faceIndex].C];
                    points[i + 9] = (Point3d)arg_mesh.Vertices[arg_mesh.Faces[faceIndex].C] * 0.5 + (Point3d)arg_mesh.Vertices[arg_mesh.Faces[faceIndex].D] * 0.5;
                    points[i + 10] = MeshToolsMeasure.FaceCenter(arg_mesh, faceIndex);
                    points[i + 11] = (Point3d)arg_mesh.Vertices[arg_mesh.Faces[faceIndex].C] * 0.5 + (Point3d)arg_mesh.Vertices[arg_mesh.Faces[faceIndex].B] * 0.5;

                    points[i + 12] = arg_mesh.Vertices[arg_mesh.Faces[faceIndex].D];
                    points[i + 13] = (Point3d)arg_mesh.Vertices[arg_mesh.Faces[faceIndex].D] * 0.5 + (Point3d)arg_mesh.Vertices[arg_mesh.Faces[faceIndex].A] * 0.5;
                    points[i + 14] = MeshToolsMeasure.FaceCenter(arg_mesh, faceIndex);
                    points[i + 15] = (Point3d)arg_mesh.Vertices[arg_mesh.Faces[faceIndex].D] * 0.5 + (Point3d)arg_mesh.Vertices[arg_mesh.Faces[faceIndex].C] * 0.5;

                    mface[j] = new MeshFace(i, i + 1, i + 2, i + 3);
                    mface[j + 1] = new MeshFace(i + 4, i + 5, i + 6, i + 7);
                    mface[j + 2] = new MeshFace(i + 8, i + 9, i + 10, i + 11);
                    mface[j + 3] = new MeshFace(i + 12, i + 13, i + 14, i + 15);

                    tab_color[j] = arg_lst_colorsOnVertex[arg_mesh.Faces[faceIndex].A];
                    tab_color[j + 1] = arg_lst_colorsOnVertex[arg_mesh.Faces[faceIndex].B];
                    tab_color[j + 2] = arg_lst_colorsOnVertex[arg_mesh.Faces[faceIndex].C];
                    tab_color[j + 3] = arg_lst_colorsOnVertex[arg_mesh.Faces[faceIndex].D];

                    i += 16;
                    j += 4;
                }
            }

            Mesh resu = new Mesh();

            // The result is a brand-new mesh; nothing of the input (normals, texture coordinates,
            // existing colors) is carried over.
            resu.Vertices.UseDoublePrecisionVertices = true;
            resu.Vertices.Capacity = NB_QUAD * 3 * 4 + NB_TRIQUAD * 4 * 4;
            resu.Faces.Capacity = NB_QUAD * 3 + NB_TRIQUAD * 4;
            // Because no vertex is shared between pieces, coloring a piece's four vertices gives
            // it a flat color without blending into neighbouring pieces.
            resu.Vertices.AddVertices(points);
            resu.Faces.AddFaces(mface);

            // Fills the color list with one black entry per vertex so the per-face SetColor calls
            // below have entries to overwrite.
            resu.VertexColors.CreateMonotoneMesh(System.Drawing.Color.Black);
            // Relies on resu.Faces keeping the order of mface, so face m is the piece whose color
            // was stored at tab_color[m].
            for (int m = 0; m < resu.Faces.Count; m++)
            {
                resu.VertexColors.SetColor(resu.Faces[m], tab_color[m]);
            }

            return resu;
        }


        /// <summary>
        /// Same corner-piece coloring as ColorDualMeshKeepQuads, but every face is first made a
        /// triangle, so each face always contributes exactly 3 pieces and 12 points.
        /// </summary>
        public static Mesh ColorDualMeshTriangulate(Mesh arg_mesh, List<Color> arg_lst_colorsOnVertex)
        {
            if (arg_mesh.Vertices.Count > arg_lst_colorsOnVertex.Count)
            {
                return null;
            }

            // This converts the caller's mesh in place, so after the call the input mesh no longer
            // has quads; face indices used below refer to the converted faces.
            arg_mesh.Faces.ConvertQuadsToTriangles();
            // Counted after conversion, so it is the number of triangles the loop processes.
            int NB_TRIQUAD = arg_mesh.Faces.Count;
            Point3d[] points = new Point3d[NB_TRIQUAD * 3 * 4];
            MeshFace[] mface = new MeshFace[NB_TRIQUAD * 3];
            Color[] tab_color = new Color[NB_TRIQUAD * 3];

            for (int i = 0; i< NB_TRIQUAD; i++)
            {
                // Fixed stride of 12 points per triangle. Example: triangle 2 writes points 24 to
                // 35 and faces 6 to 8.
                int index = i * 3 * 4;
                points[index] = arg_mesh.Vertices[arg_mesh.Faces[i].A];
                points[index + 1] = (Point3d)arg_mesh.Vertices[arg_mesh.Faces[i].A] * 0.5 + (Point3d)arg_mesh.Vertices[arg_mesh.Faces[i].B] * 0.5;
                points[index + 2] = MeshToolsMeasure.FaceCenter(arg_mesh, i);
                points[index + 3] = (Point3d)arg_mesh.Vertices[arg_mesh.Faces[i].A] * 0.5 + (Point3d)arg_mesh.Vertices[arg_mesh.Faces[i].C] * 0.5;

                points[index + 4] = arg_mesh.Vertices[arg_mesh.Faces[i].B];
                points[index + 5] = (Point3d)arg_mesh.Vertices[arg_mesh.Faces[i].B] * 0.5 + (Point3d)arg_mesh.Vertices[arg_mesh.Faces[i].C] * 0.5;
                points[index + 6] = MeshToolsMeasure.FaceCenter(arg_mesh, i);
                points[index + 7] = (Point3d)arg_mesh.Vertices[arg_mesh.Faces[i].B] * 0.5 + (Point3d)arg_mesh.Vertices[arg_mesh.Faces[i].A] * 0.5;

                points[index + 8] = arg_mesh.Vertices[arg_mesh.Faces[i].C];
                points[index + 9] = (Point3d)arg_mesh.Vertices[arg_mesh.Faces[i].C] * 0.5 + (Point3d)arg_mesh.Vertices[arg_mesh.Faces[i].A] * 0.5;
                points[index + 10] = MeshToolsMeasure.FaceCenter(arg_mesh, i);
                points[index + 11] = (Point3d)arg_mesh.Vertices[arg_mesh.Faces[i].C] * 0.5 + (Point3d)arg_mesh.Vertices[arg_mesh.Faces[i].B] * 0.5;

                mface[i * 3] = new MeshFace(index, index + 1, index + 2, index + 3);
                mface[i * 3 + 1] = new MeshFace(index + 4, index + 5, index + 6, index + 7);
                mface[i * 3 + 2] = new MeshFace(index + 8, index + 9, index + 10, index + 11);

                // Corner colors are still looked up by vertex index from the converted faces,
                // following the A, B, C order of the pieces.
                tab_color[i * 3] = arg_lst_colorsOnVertex[arg_mesh.Faces[i].A];
                tab_color[i * 3 + 1] = arg_lst_colorsOnVertex[arg_mesh.Faces[i].B];
                tab_color[i * 3 + 2] = arg_lst_colorsOnVertex[arg_mesh.Faces[i].C];
            }

            Mesh resu = new Mesh();

            resu.Vertices.UseDoublePrecisionVertices = true;
            resu.Vertices.Capacity = NB_TRIQUAD * 3 * 4;
            resu.Faces.Capacity = NB_TRIQUAD * 3;
            resu.Vertices.AddVertices(points);
            resu.Faces.AddFaces(mface);

            resu.VertexColors.CreateMonotoneMesh(System.Drawing.Color.Black);
            for (int m = 0; m < resu.Faces.Count; m++)
            {
                resu.VertexColors.SetColor(resu.Faces[m], tab_color[m]);
            }

            return resu;
        }

        /// <summary>
        /// Colors a Mesh from 3 lists with values.
        /// </summary>
        /// <param name="mesh">The Mesh to color.</param>
        /// <param name="lst_values1">Red values.</param>
        /// <param name="lst_values2">Green values.</param>
        /// <param name="lst_values3">Blue values.</param>
        /// <returns>A new mesh colored by vertex.</returns>
        public static Mesh ColorMeshListUnit(Mesh mesh, List<double> lst_values1, List<double> lst_values2, List<double> lst_values3)
        {
            // copie du maillage
            Mesh resu = mesh.DuplicateMesh();

            // clearing color
            resu.VertexColors.Clear();

            // Every list must reach the vertex count; if any is shorter the copy is returned with
            // no vertex colors at all, while longer lists are read only up to the vertex count.
            if (lst_values1.Count >= mesh.Vertices.Count && lst_values2.Count >= mesh.Vertices.Count && lst_values3.Count >= mesh.Vertices.Count)
            {
                Color[] tabc = new Color[resu.Vertices.Count];

                for (int i = 0; i < resu.Vertices.Count; i++)
                {
                    // Values are used directly as 0..1 channel fractions with no remapping.
                    // Example: 0.5 gives (int)127.5 = 127. A value outside 0..1 yields a channel
                    // outside 0..255, which Color.FromArgb rejects with an exception.
                    tabc[i] = Color.FromArgb((int)(lst_values1[i] * 255), (int)(lst_values2[i] * 255), (int)(lst_values3[i] * 255));
                }

                resu.VertexColors.AppendColors(tabc);
            }

            return resu;
        }

        /// <summary>
        /// Builds RGB colors from three per-vertex value lists, each passed through MathTools.Scale
        /// with bounds 0 and 255 before use.
        /// </summary>
        public static Mesh ColorMeshList(Mesh mesh, List<double> lst_values1, List<double> lst_values2, List<double> lst_values3)
        {
            // copie du maillage
            Mesh resu = mesh.DuplicateMesh();

            // clearing color
            resu.VertexColors.Clear();

            if (lst_values1.Count >= mesh.Vertices.Count && lst_values2.Count >= mesh.Vertices.Count && lst_values3.Count >= mesh.Vertices.Count)
            {
                Color[] tabc = new Color[resu.Vertices.Count];

                // Together with the check above, only lists whose length equals the vertex count
                // are colored; any other length returns the uncolored copy.
                if (lst_values1.Count != mesh.Vertices.Count) return resu;
                if (lst_values2.Count != mesh.Vertices.Count) return resu;
                if (lst_values3.Count != mesh.Vertices.Count) return resu;

                // Each channel is scaled on its own, so the three lists need not share a range.
                List<double> scaled1 = MathTools.Scale(lst_values1, 0, 255);
                List<double> scaled2 = MathTools.Scale(lst_values2, 0, 255);
                List<double> scaled3 = MathTools.Scale(lst_values3, 0, 255);

                for (int i = 0; i < resu.Vertices.Count; i++)
                {
                    // The scaled value is truncated, then reduced modulo 256, so a truncated 256
                    // would become 0 rather than exceed the channel range.
                    tabc[i] = Color.FromArgb((int)scaled1[i] % 256, (int)scaled2[i] % 256, (int)scaled3[i] % 256);
                }

                resu.VertexColors.AppendColors(tabc);
            }
            return resu;
        }
        /// <summary>
        /// Two-list variant: the lists drive red and green, and blue is held constant.
        /// </summary>
        public static Mesh ColorMeshList(Mesh mesh, List<double> lst_values1, List<double> lst_values2)
        {
            // copie du maillage
            Mesh resu = mesh.DuplicateMesh();

            // clearing color
            resu.VertexColors.Clear();

            if (lst_values1.Count >= mesh.Vertices.Count && lst_values2.Count >= mesh.Vertices.Count)
            {
                Color[] tabc = new Color[resu.Vertices.Count];

                if (lst_values1.Count != mesh.Vertices.Count) return resu;
                if (lst_values2.Count != mesh.Vertices.Count) return resu;

                List<double> scaled1 = MathTools.Scale(lst_values1, 0, 255);
                List<double> scaled2 = MathTools.Scale(lst_values2, 0, 255);

                for (int i = 0; i < resu.Vertices.Count; i++)
                {
                    // Blue is fixed at 128 for every vertex, so only red and green vary across the
                    // mesh.
                    tabc[i] = Color.FromArgb((int)scaled1[i] % 256, (int)scaled2[i] % 256, 128);
                }

                resu.VertexColors.AppendColors(tabc);
            }
            return resu;
        }
        /// <summary>
        /// Maps one value per vertex onto a Grasshopper gradient after passing the values through
        /// MathTools.Scale with bounds 0 and 1.
        /// </summary>
        public static Mesh ColorMeshListGradientAutoScale(Mesh mesh, List<double> lst_values, GH_Gradient gradient)
        {
            // copie du maillage
            Mesh resu = mesh.DuplicateMesh();

            // clearing color
            resu.VertexColors.Clear();

            if (lst_values.Count >= mesh.Vertices.Count)
            {
                Color[] tabc = new Color[resu.Vertices.Count];

                // A list longer than the vertex count passes the outer test but is rejected here,
                // so only an exact count produces colors.
                if (lst_values.Count != mesh.Vertices.Count) return resu;

                List<double> scaledValues = MathTools.Scale(lst_values, 0, 1);

                for (int i = 0; i < resu.Vertices.Count; i++)
                {
                    // Vertex i takes the gradient color at its scaled value, so the color order
                    // follows the vertex order of the mesh.
                    tabc[i] = gradient.ColourAt(scaledValues[i]);
                }

                resu.VertexColors.AppendColors(tabc);
            }
            return resu;
        }

        /// <summary>
        /// Array overload of the same gradient coloring; it uses the array form of MathTools.Scale
        /// and the same exact-length rule.
        /// </summary>
        public static Mesh ColorMeshListGradientAutoScale(Mesh mesh, double[] tab_values, GH_Gradient gradient)
        {
            // copie du maillage
            Mesh resu = mesh.DuplicateMesh();

            // clearing color
            resu.VertexColors.Clear();

            if (tab_values.Length >= mesh.Vertices.Count)
            {
                Color[] tabc = new Color[resu.Vertices.Count];

                if (tab_values.Length != mesh.Vertices.Count) return resu;

                double[] scaledValues = MathTools.Scale(tab_values, 0, 1);

                for (int i = 0; i < resu.Vertices.Count; i++)
                {
                    tabc[i] = gradient.ColourAt(scaledValues[i]);
                }

                resu.VertexColors.AppendColors(tabc);
            }
            return resu;
        }

        /// <summary>
        /// Integer overload; the ints are passed to MathTools.Scale, which here returns doubles for
        /// the gradient lookup.
        /// </summary>
        public static Mesh ColorMeshListGradientAutoScale(Mesh mesh, List<int> lst_values, GH_Gradient gradient)
        {
            // copie du maillage
            Mesh resu = mesh.DuplicateMesh();

            // clearing color
            resu.VertexColors.Clear();

            if (lst_values.Count >= mesh.Vertices.Count)
            {
                Color[] tabc = new Color[resu.Vertices.Count];

                if (lst_values.Count != mesh.Vertices.Count) return resu;

                List<double> scaledValues = MathTools.Scale(lst_values, 0, 1);

                for (int i = 0; i < resu.Vertices.Count; i++)
                {
                    tabc[i] = gradient.ColourAt(scaledValues[i]);
                }

                resu.VertexColors.AppendColors(tabc);
            }
            return resu;
        }

        /// <summary>
        /// Like the auto-scaled gradient coloring but without any rescaling, so the caller must
        /// supply values already in the gradient's parameter range.
        /// </summary>
        public static Mesh ColorMeshListGradientNoAutoRemap(Mesh mesh, List<double> lst_values, GH_Gradient gradient)
        {
            // copie du maillage
            Mesh resu = mesh.DuplicateMesh();

            // clearing color
            resu.VertexColors.Clear();

            if (lst_values.Count >= mesh.Vertices.Count)
            {
                Color[] tabc = new Color[resu.Vertices.Count];

                if (lst_values.Count != mesh.Vertices.Count) return resu;

                for (int i = 0; i < resu.Vertices.Count; i++)
                {
                    // The raw value is handed to ColourAt unchanged; two vertices with equal
                    // values always get the same color regardless of the rest of the list.
                    tabc[i] = gradient.ColourAt(lst_values[i]);
                }

                resu.VertexColors.AppendColors(tabc);
            }
            return resu;
        }

        /// <summary>
        /// Grey coloring: each value is passed through MathTools.Scale with bounds 0 and 255 and
        /// used for all three channels.
        /// </summary>
        public static Mesh ColorMeshListGreyScale(Mesh mesh, List<double> lst_values)
        {
            // copie du maillage
            Mesh resu = mesh.DuplicateMesh();

            // clearing color
            resu.VertexColors.Clear();

            if (lst_values.Count >= mesh.Vertices.Count)
            {
                Color[] tabc = new Color[resu.Vertices.Count];

                if (lst_values.Count != mesh.Vertices.Count) return resu;

                List<double> scaledValues = MathTools.Scale(lst_values, 0, 255);

                for (int i = 0; i < resu.Vertices.Count; i++)
                {
                    // Truncate then modulo 256, the same guard as the RGB variant; equal R, G and
                    // B give a grey level.
                    int val = (int)scaledValues[i] % 256;
                    tabc[i] = Color.FromArgb(val, val, val);
                }

                resu.VertexColors.AppendColors(tabc);
            }
            return resu;
        }

        /// <summary>
        /// Integer overload of the grey coloring with the same exact-count rule.
        /// </summary>
        public static Mesh ColorMeshListGreyScale(Mesh mesh, List<int> lst_values)
        {
            // copie du maillage
            Mesh resu = mesh.DuplicateMesh();

            // clearing color
            resu.VertexColors.Clear();

            if (lst_values.Count >= mesh.Vertices.Count)
            {
                Color[] tabc = new Color[resu.Vertices.Count];

                if (lst_values.Count != mesh.Vertices.Count) return resu;

                List<double> scaledValues = MathTools.Scale(lst_values, 0, 255);

                for (int i = 0; i < resu.Vertices.Count; i++)
                {
                    int val = (int)scaledValues[i] % 256;
                    tabc[i] = Color.FromArgb(val, val, val);
                }

                resu.VertexColors.AppendColors(tabc);
            }
            return resu;
        }

        /// <summary>
        /// Float overload; scaling stays in float before the truncation to a channel value.
        /// </summary>
        public static Mesh ColorMeshListGreyScale(Mesh mesh, List<float> lst_values)
        {
            // copie du maillage
            Mesh resu = mesh.DuplicateMesh();

            // clearing color
            resu.VertexColors.Clear();

            if (lst_values.Count >= mesh.Vertices.Count)
            {
                Color[] tabc = new Color[resu.Vertices.Count];

                if (lst_values.Count != mesh.Vertices.Count) return resu;

                List<float> scaledValues = MathTools.Scale(lst_values, 0, 255);

                for (int i = 0; i < resu.Vertices.Count; i++)
                {
                    int val = (int)scaledValues[i] % 256;
                    tabc[i] = Color.FromArgb(val, val, val);
                }

                resu.VertexColors.AppendColors(tabc);
            }
            return resu;
        }

        /// <summary>
        /// Seeds a random two-state pattern per vertex for use as reaction-diffusion start values:
        /// red and green each flip between 0 and 255, and blue stays at 128.
        /// </summary>
        public static Mesh ColorMeshVertexForReactionDiffusion(Mesh mesh, double limit, int seed)
        {
            // The limit is passed through MathTools.Clamp with 0 and 1 before being used as a
            // probability threshold against NextDouble draws.
            limit = MathTools.Clamp(limit, 0, 1);
            // A fixed seed makes the pattern repeatable between calls with the same seed and
            // vertex order.
            Random r = new Random(seed);

            // copie du maillage
            Mesh resu = mesh.DuplicateMesh();

            // clearing color
            resu.VertexColors.Clear();

            Color[] tabc = new Color[resu.Vertices.Count];

            for (int i = 0; i < resu.Vertices.Count; i++)
            {
                // Red is 0 when the draw falls below the limit. Example: with limit 0.3, about 30%
                // of vertices get red 0 and the rest 255.
                double value1 = r.NextDouble() < limit ? 0 : 255;
                // A second, independent draw: green is 255 when it is at most the limit, so about
                // the same share of vertices as above turns green, but not necessarily the same
                // vertices.
                double value2 = r.NextDouble() > limit ? 0 : 255;
                double value3 = 128;
                tabc[i] = Color.FromArgb((int)value1, (int)value2, (int)value3);
            }
            resu.VertexColors.AppendColors(tabc);

            return resu;
        }

        /// <summary>
        /// Assigns seeded random colors per vertex; in unit mode the three channels of each color
        /// are made to add up to 255.
        /// </summary>
        public static Mesh ColorMeshVertexRandom(Mesh mesh, bool unit, int seed)
        {
            // copie du maillage
            Mesh resu = mesh.DuplicateMesh();

            // clearing color
            resu.VertexColors.Clear();

            Random r = new Random(seed);

            Color[] tabc = new Color[resu.Vertices.Count];

            for (int i = 0; i < resu.Vertices.Count; i++)
            {
                int R, G, B;
                if (unit)
                {
                    double tRed = r.NextDouble();
                    double tGreen = r.NextDouble();
                    double tBlue = r.NextDouble();

                    // Normalizing by the sum makes the three fractions add to 1. Example: draws
                    // 0.2, 0.3 and 0.5 sum to 1.0, giving R = 51, G = (int)76.5 = 76 and B = 255 -
                    // 51 - 76 = 128.
                    double total = tRed + tGreen + tBlue;
                    tRed /= total;
                    tGreen /= total;
                    tBlue /= total;

                    R = (int)(255 * tRed);
                    G = (int)(255 * tGreen);
                    // Blue takes the remainder instead of its own truncation, so R + G + B is
                    // exactly 255; since R and G are each rounded down, B cannot fall below 0.
                    B = 255 - R - G;
                }
                else
                {
                    // Independent channels; NextDouble is below 1, so each channel is at most
                    // (int)254.99 = 254.
                    R = (int)(255 * r.NextDouble());
                    G = (int)(255 * r.NextDouble());
                    B = (int)(255 * r.NextDouble());
                }

                tabc[i] = Color.FromArgb(R % 256, G % 256, B % 256);
            }

            resu.VertexColors.AppendColors(tabc);

            return resu;
        }

        /// <summary>
        /// Colors vertices by position in the bounding box: X, Y and Z drive red, green and blue as
        /// ramps that repeat n times across the box.
        /// </summary>
        public static Mesh ColorMeshvertexGradiant(Mesh mesh, int n)
        {
            // copie du maillage
            Mesh resu = mesh.DuplicateMesh();
            // clearing color
            resu.VertexColors.Clear();

            // Boudning Box
            BoundingBox meshBB = resu.GetBoundingBox(true);
            // The box extents are the divisors in the ramp formula below.
            double dX = meshBB.Diagonal.X;
            double dY = meshBB.Diagonal.Y;
            double dZ = meshBB.Diagonal.Z;
            // A flat mesh has zero extent along an axis; replacing it by 1 avoids a division by
            // zero, and since every vertex then sits at the minimum that channel is 0.
            if (dX == 0)
            {
                dX = 1;
            }

            if (dY == 0)
            {
                dY = 1;
            }

            if (dZ == 0)
            {
                dZ = 1;
            }

            // Corner(true, true, true) is the minimum corner, so vertex offsets from it run from 0
            // up to the extent.
            double minX = meshBB.Corner(true, true, true).X;
            double minY = meshBB.Corner(true, true, true).Y;
            double minZ = meshBB.Corner(true, true, true).Z;

            Color[] colors = new Color[resu.Vertices.Count];

            for (int i = 0; i < resu.Vertices.Count; i++)
            {
                // Example: with n = 2, a vertex halfway along X gives 255 * 0.5 * 2 = 255, and one
                // at the far end gives 510 % 256 = 254, so the red ramp climbs twice across the
                // box.
                double R = (255 * (resu.Vertices[i].X - minX) * n / dX) % 256; //Valeur entre 0 et 255 dépendant de X
                double G = (255 * (resu.Vertices[i].Y - minY) * n / dY) % 256; //Valeur entre 0 et 255 dépendant de Y
                double B = (255 * (resu.Vertices[i].Z - minZ) * n / dZ) % 256; //Valeur entre 0 et 255 dépendant de Z

                // The doubles are truncated here, after the modulo, so each channel stays in
                // 0..255 for non-negative n.
                colors[i] = Color.FromArgb((int)R, (int)G, (int)B);
            }

            resu.VertexColors.AppendColors(colors);

            return resu;
        }

        /// <summary>
        /// Gives every vertex of a copy the same color, which makes the mesh display in one flat
        /// color.
        /// </summary>
        public static Mesh ColorMesh(Mesh mesh, Color color)
        {
            // copie du maillage
            Mesh resu = mesh.DuplicateMesh();

            // clearing color
            resu.VertexColors.Clear();

            Color[] tabc = new Color[resu.Vertices.Count];

            for (int i = 0; i < resu.Vertices.Count; i++)
            {
                tabc[i] = color;
            }

            resu.VertexColors.AppendColors(tabc);

            return resu;
        }

        /// <summary>
        /// Colors each mesh uniformly with one color per mesh; output order matches input order.
        /// </summary>
        public static List<Mesh> ColorMeshesRandomlySystemColor(List<Mesh> meshes, int seed)
        {
            List<Mesh> resu = new List<Mesh>();

            // The seed makes the color picks repeatable, and one color is requested per mesh so
            // the lists line up by index.
            List<Color> lstColors = ColorTools.RandomSystemColors(meshes.Count, seed);

            for (int i = 0; i < meshes.Count; i++)
            {
                resu.Add(ColorMesh(meshes[i], lstColors[i]));
            }

            return resu;
        }

        /// <summary>
        /// Turns a mixed list of Grasshopper geometry into meshes: curves become pipes, meshes pass
        /// through, and points become small spheres of the given radius.
        /// </summary>
        public static List<Mesh> IGH_geometryToMeshes(List<IGH_GeometricGoo> lst_geometries, double radius)
        {
            List<Mesh> meshpipes = new List<Mesh>();

            foreach (IGH_GeometricGoo geom in lst_geometries)
            {
                if (geom != null)
                {
                    Curve resuCurve = null;
                    Mesh resuMesh = null;
                    Point3d resuPoint = Point3d.Unset;
                    // The checks run curve first, then mesh, then point, so a goo that converts to
                    // a curve always becomes a pipe. Null items and items matching none of the
                    // three add nothing, so output indices need not match input indices.
                    if (Grasshopper.Kernel.GH_Convert.ToCurve(geom, ref resuCurve, Grasshopper.Kernel.GH_Conversion.Both))
                    {

                        Point3d[] tab_points;
                        // Division count is ten per radius of length, held between 1 and 100.
                        // Example: length 50 with radius 2 gives 250, capped at 100; length 1 with
                        // radius 2 gives (int)5.0 = 5.
                        int div = System.Math.Min(100, System.Math.Max(1,(int)((resuCurve.GetLength() / radius) * 10)));
                        // With includeEnds true the division points start at the curve start, so
                        // consecutive points give the segments approximating the curve.
                        double[] tabParams = resuCurve.DivideByCount(div, true, out tab_points);

                        List<Line> lstLines = new List<Line>();
                        // Joins each division point to the next, giving one fewer segment than
                        // there are points.
                        for (int i = 0; i < tabParams.Length - 1; i++)
                        {
                            lstLines.Add(new Line(tab_points[i],tab_points[i+1]));
                        }

                        // On a closed curve the end point is not repeated, so the last segment
                        // joins the last division point back to the first.
                        if (resuCurve.IsClosed && tab_points.Length > 1)
                        {
                            lstLines.Add(new Line(tab_points[tab_points.Length - 1], tab_points[0]));
                        }

                        // All segments of one curve are piped together, so each curve contributes
                        // a single mesh.
                        meshpipes.Add(MeshTools.FastPipe(lstLines, radius));

                    }else if (GH_Convert.ToMesh(geom, ref resuMesh, GH_Conversion.Both))
                    {
                        // Meshes are added as returned by the conversion, without copying or
                        // recoloring.
                        meshpipes.Add(resuMesh);
                    }
                    else if (GH_Convert.ToPoint3d(geom, ref resuPoint, GH_Conversion.Both))
                    {
                        // The sphere is built on a plane at the point with the world Z axis as
                        // normal, with 20 as its last argument.
                        meshpipes.Add(MeshTools.IcosahedronSphere(new Plane(resuPoint, Vector3d.ZAxis), radius, 20));
                    }
                }
            }

            return meshpipes;
        }

        /// <summary>
        /// Returns a new displaced (bumped) Mesh.
        /// This function offsets each vertex of the mesh
        /// along its normal vector by a
        /// distance determined by an input number.
        /// </summary>
        /// <param name="mesh">The mesh to displace.</param>
        /// <param name="values">The values list.</param>
        /// <param name="min">Min value for any value.</param>
        /// <param name="max">Max value for any value.</param>
        /// <returns>A new Mesh.</returns>
        public static Mesh BumpMesh(Mesh mesh, List<double> values, double min, double max)
        {
            // Null input, a null value list or a value count that differs from the vertex count
            // all return null instead of a mesh.
            if (mesh == null)
            {
                return null;
            }

            if (values == null)
            {
                return null;
            }

            if (mesh.Vertices.Count != values.Count)
            {
                return null;
            }

            // When normals are missing, they are rebuilt and unified on the caller's mesh itself,
            // so the input gains normals as a side effect.
            if (mesh.Vertices.Count != mesh.Normals.Count)
            {
                mesh.RebuildNormals();
                mesh.UnifyNormals();
            }

            // A fresh mesh is built; it keeps vertex order so the input faces stay valid for it,
            // but vertex colors are not carried over.
            Mesh resu = new Mesh();

            // scaling of the input values list
            List<double> scaledVal = MathTools.Scale(values, min, max);

            // deplacing vertices along the normal vector
            List<Point3d> new_pts = new List<Point3d>();
            // Values are first passed through MathTools.Scale with min and max; vertex i then
            // moves along normal i by scaled value i.
            for (int i = 0; i < scaledVal.Count; i++)
            {
                // A positive scaled value pushes the vertex along its normal direction and a
                // negative one pulls it the opposite way.
                new_pts.Add((Point3d)mesh.Vertices[i] + (Vector3d)mesh.Normals[i] * scaledVal[i]);
            }

            resu.Vertices.AddVertices(new_pts);

            // texture coordinates
            resu.TextureCoordinates.Clear();

            // Texture coordinates are copied by index only when the input has them, which holds
            // because the vertex order is unchanged.
            if (mesh.TextureCoordinates != null && mesh.TextureCoordinates.Count != 0)
            {
                resu.TextureCoordinates.AddRange(mesh.TextureCoordinates.ToArray());
            }

            // faces
            resu.Faces.AddFaces(mesh.Faces);
            // The normals are recomputed from the displaced vertices, since the original normals
            // no longer describe the bumped surface.
            resu.RebuildNormals();
            resu.UnifyNormals();
            return resu;
        }
    }
}
