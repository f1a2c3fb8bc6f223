/*
 * Reads STL files into Rhino meshes. ReadSTL looks at the start of a file to choose the ASCII or
 * binary reader, then optionally repairs the meshes. An ASCII file can hold several solid blocks,
 * and each becomes its own mesh and name through repeated calls to the StreamReader overload. A
 * binary file always gives one mesh, named by its header text. Both readers add three separate
 * vertices per triangle, so vertices are not shared until they are merged.
 */
using Rhino.Geometry;

using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Globalization;

namespace ELDEREX
{
    public static class InOutTools
    {
        #region Read STL

        public static List<Mesh> ReadSTL(string arg_fileName, bool arg_cure, out List<string> out_lst_names)
        {
            List<Mesh> lst_meshes = new List<Mesh>();
            out_lst_names = new List<string>();

            string str_header = null;
            bool b_isBinary = true;

            if (File.Exists(arg_fileName))
            {
                using (BinaryReader br = new BinaryReader(File.Open(arg_fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    // first 160 bytes
                    var str_header_buffer1 = br.ReadBytes(160);
                    var str_header_test = new string(Encoding.ASCII.GetString(str_header_buffer1).ToCharArray());

                    // Binary headers may also begin with "solid", so the ASCII reader is chosen
                    // only when facet keywords also appear in the first 160 bytes; a file shorter
                    // than 160 bytes is tested on whatever bytes it has.
                    if (str_header_test != null && str_header_test.Contains("solid ") && str_header_test.Contains("outer") && str_header_test.Contains("loop"))
                    {
                        b_isBinary = false;
                    }
                    else
                    {
                        b_isBinary = true;
                    }
                }

                if (b_isBinary)
                {
                    lst_meshes.Add(ReadBinarySTLFile(arg_fileName, out str_header));
                    out_lst_names.Add(str_header);
                }
                else
                {
                    lst_meshes = ReadAsciiSTLFile(arg_fileName, out out_lst_names);
                }
            }

            // cure
            foreach (Mesh mesh in lst_meshes)
            {
                if (arg_cure)
                {
                    // Merging identical vertices connects the separate per-triangle vertices, so
                    // normals can then be unified and rebuilt across shared edges.
                    mesh.Vertices.CombineIdentical(true, true);
                    mesh.Faces.CullDegenerateFaces();
                    mesh.UnifyNormals();
                    mesh.RebuildNormals();
                    mesh.Compact();
                }
                else
                {
                    // Without repair, only degenerate faces are removed and the vertices stay
                    // unwelded.
                    mesh.Faces.CullDegenerateFaces();
                }
            }

            return lst_meshes;
        }

        public static List<Mesh> ReadAsciiSTLFile(string fileName, out List<string> stlNames)
        {
            string text = "no name";
            List<Mesh> meshes = new List<Mesh>();
            stlNames = new List<string>();
            if (File.Exists(fileName))
            {
                using (StreamReader reader = new StreamReader(fileName))
                {
                    Mesh mesh;
                    // Each call consumes one solid block; the null returned after the last block,
                    // or for a block whose counts do not match, ends the loop, so blocks after a
                    // malformed one are not read.
                    do
                    {
                        mesh = InOutTools.ReadAsciiSTLFile(reader, out text);
                        if (mesh != null)
                        {
                            meshes.Add(mesh);
                            stlNames.Add(text);
                        }
                    } while (mesh != null);
                }
            }
            return meshes;
        }

        /// <summary>
        /// Reads one solid block from the current reader position and leaves the reader after its
        /// end line. It returns null at end of input or when the vertex count is not three times
        /// the facet count.
        /// </summary>
        public static Mesh ReadAsciiSTLFile(StreamReader reader, out string text)
        {
            string line = "No STL file";
            string[] tokens = { " " };
            int count = 0;
            Mesh mesh = new Mesh();
            text = "No Name";
            line = reader.ReadLine();
            if (line != null)
            {
                // check name
                tokens = line.Split(new char[] { ' ', '\t', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                // The name is the last token of the solid line, so "solid part A" is named "A"; a
                // bare "solid" line keeps "No Name".
                if (tokens.Length > 1)
                {
                    mesh.SetUserString("Name", tokens[tokens.Length - 1]);
                    text = tokens[tokens.Length - 1];
                }

                // This line is only tested for the end marker; the loop body reads the next line
                // before it checks for vertex or endfacet.
                line = reader.ReadLine();
                while (line != null && !line.Contains("endsolid") && !line.Contains("end solid"))
                {
                    line = reader.ReadLine();
                    if (line != null)
                    {
                        // collect vertices
                        if (line.Contains("vertex"))
                        {
                            tokens = line.Split(new char[] { ' ', '\t', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                            if (tokens.Length > 3)
                            {
                                // Coordinates are parsed with the invariant culture, so "1.5"
                                // reads the same under any locale; a malformed number throws.
                                mesh.Vertices.Add(double.Parse(tokens[1], CultureInfo.InvariantCulture), double.Parse(tokens[2], CultureInfo.InvariantCulture), double.Parse(tokens[3], CultureInfo.InvariantCulture));
                            }
                        }
                        if (line.Contains("endfacet"))
                        {
                            count++;
                        }
                    }
                }

                if (mesh.Vertices.Count == count * 3)
                {
                    for (int i = 0; i < count; i++)
                    {
                        // Vertices were stored in triangle order, so facet i uses vertices 3i to
                        // 3i+2; for example, two facets give faces (0,1,2) and (3,4,5).
                        mesh.Faces.AddFace(i * 3, i * 3 + 1, i * 3 + 2);
                    }

                    // No face normals are read from the ASCII text, so the counts differ for any
                    // non-empty mesh and the normals are rebuilt.
                    if (mesh.FaceNormals.Count != mesh.Faces.Count)
                    {
                        mesh.RebuildNormals();
                    }
                    mesh.Normals.ComputeNormals();
                }
                else
                {
                    mesh = null;
                }
            }
            else
            {
                mesh = null;
            }
            return mesh;
        }

        /// <summary>
        /// Reads the whole file as one mesh and returns the first line unchanged as the header
        /// text. It returns the mesh even when the vertex and facet counts do not match; in that
        /// case, no faces are added.
        /// </summary>
        public static Mesh ReadAsciiSTLFileObsolete(string arg_fileName, out string out_headerText)
        {
            out_headerText = "Not possible to read this STL !!!";
            string line = "No STL File";
            string[] tokens = { " " };
            int count = 0;
            Mesh mesh = new Mesh();
            if (File.Exists(arg_fileName))
            {
                using (StreamReader reader = new StreamReader(arg_fileName))
                {
                    out_headerText = reader.ReadLine();
                    line = reader.ReadLine();
                    while (!line.Contains("endsolid") && !line.Contains("end solid"))
                    {
                        line = reader.ReadLine();
                        // collect vertices
                        if (line.Contains("vertex"))
                        {
                            tokens = line.Split(new char[] { ' ', '\t', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                            if (tokens.Length > 3)
                            {
                                mesh.Vertices.Add(double.Parse(tokens[1], CultureInfo.InvariantCulture), double.Parse(tokens[2], CultureInfo.InvariantCulture), double.Parse(tokens[3], CultureInfo.InvariantCulture));
                            }
                        }
                        if (line.Contains("endfacet"))
                        {
                            count++;
                        }
                    }

                    if (mesh.Vertices.Count == count * 3)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            mesh.Faces.AddFace(i * 3, i * 3 + 1, i * 3 + 2);
                        }
                    }

                    if (mesh.FaceNormals.Count != mesh.Faces.Count)
                    {
                        mesh.RebuildNormals();
                    }
                    mesh.Normals.ComputeNormals();

                }
            }

            return mesh;
        }

        /// <summary>
        /// Follows the binary STL layout: an 80-byte header, a 32-bit triangle count, then 50 bytes
        /// per triangle made up of a normal and three vertices as 32-bit floats plus a 2-byte
        /// attribute. BinaryReader reads these values little-endian.
        /// </summary>
        public static Mesh ReadBinarySTLFile(string arg_fileName, out string out_headerText)
        {
            char[] header_info = null;
            int num_tri = 0;
            float x, y, z;
            float normX, normY, normZ;

            Mesh mesh = new Mesh();
            if (File.Exists(arg_fileName))
            {
                // open the file
                using (BinaryReader reader = new BinaryReader(
                    File.Open(arg_fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    // 80 bytes header
                    header_info = Encoding.ASCII.GetChars(reader.ReadBytes(80));

                    // number of mesh faces
                    num_tri = reader.ReadInt32();

                    for (int i = 0; i < num_tri; i++)
                    {
                        // read normal first
                        normX = reader.ReadSingle();
                        normY = reader.ReadSingle();
                        normZ = reader.ReadSingle();
                        // Face normals come from the file, one per triangle, in the same order as
                        // the faces added below.
                        mesh.FaceNormals.AddFaceNormal(normX, normY, normZ);

                        // read vertices of mesh faces
                        x = reader.ReadSingle();
                        y = reader.ReadSingle();
                        z = reader.ReadSingle();
                        mesh.Vertices.Add(x, y, z);

                        x = reader.ReadSingle();
                        y = reader.ReadSingle();
                        z = reader.ReadSingle();
                        mesh.Vertices.Add(x, y, z);

                        x = reader.ReadSingle();
                        y = reader.ReadSingle();
                        z = reader.ReadSingle();
                        mesh.Vertices.Add(x, y, z);

                        // Attribute (Color) of mesh faces
                        reader.ReadInt16();
                    }

                    for (int i = 0; i < num_tri; i++)
                    {
                        mesh.Faces.AddFace(i * 3, i * 3 + 1, i * 3 + 2);
                    }
                }
            }
            // When the file does not exist, header_info is still null and the string constructor
            // returns an empty string; the mesh stays empty.
            out_headerText = new string(header_info);

            mesh.Normals.ComputeNormals();

            return mesh;
        }
        #endregion
    }
}
