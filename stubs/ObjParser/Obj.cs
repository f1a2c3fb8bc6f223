// Replacement for the ObjParser OBJ reader (not served), written from its caller: reads the v, vt, vn and f
// lines of a Wavefront .obj file and makes a Rhino mesh with the file's vertex order.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Rhino.Geometry;

namespace ObjParser
{
    public class Obj
    {
        readonly List<Point3d> vertices = new List<Point3d>();
        readonly List<Point2f> textures = new List<Point2f>();
        readonly List<Vector3f> normals = new List<Vector3f>();
        // Per face corner: vertex, texture and normal index (0-based, -1 when absent).
        readonly List<int[][]> faces = new List<int[][]>();

        public void LoadObj(string path)
        {
            foreach (string line in File.ReadLines(path))
            {
                string[] data = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (data.Length < 2) continue;
                switch (data[0])
                {
                    case "v": vertices.Add(new Point3d(Number(data[1]), Number(data[2]), Number(data[3]))); break;
                    case "vt": textures.Add(new Point2f(Number(data[1]), data.Length > 2 ? Number(data[2]) : 0)); break;
                    case "vn": normals.Add(new Vector3f((float)Number(data[1]), (float)Number(data[2]), (float)Number(data[3]))); break;
                    case "f":
                        var face = new int[data.Length - 1][];
                        for (int i = 1; i < data.Length; i++)
                        {
                            // "v", "v/vt", "v//vn" or "v/vt/vn"; negative indices count back from the end.
                            string[] parts = data[i].Split('/');
                            int[] counts = { vertices.Count, textures.Count, normals.Count };
                            face[i - 1] = new int[3];
                            for (int k = 0; k < 3; k++)
                            {
                                int n = k < parts.Length && parts[k].Length > 0 ? int.Parse(parts[k], CultureInfo.InvariantCulture) : 0;
                                face[i - 1][k] = n > 0 ? n - 1 : n < 0 ? counts[k] + n : -1;
                            }
                        }
                        faces.Add(face);
                        break;
                }
            }
        }

        static double Number(string s) { return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture); }

        /// <summary>
        /// flipYZ turns the OBJ's Y-up frame into Z-up (OBJ Y becomes Z); reverseFaces flips every face.
        /// Faces of more than four corners are fanned into triangles.
        /// </summary>
        public Mesh ToMesh(bool flipYZ, bool reverseFaces)
        {
            var mesh = new Mesh();
            foreach (Point3d p in vertices) mesh.Vertices.Add(flipYZ ? new Point3d(p.X, -p.Z, p.Y) : p);
            var uv = new Point2f[vertices.Count];
            var vn = new Vector3f[vertices.Count];
            bool hasUv = textures.Count > 0, hasVn = normals.Count > 0;
            foreach (int[][] face in faces)
            {
                var v = new List<int>();
                foreach (int[] c in face)
                {
                    v.Add(c[0]);
                    if (c[1] >= 0) uv[c[0]] = textures[c[1]];
                    if (c[2] >= 0) { Vector3f n = normals[c[2]]; vn[c[0]] = flipYZ ? new Vector3f(n.X, -n.Z, n.Y) : n; }
                }
                if (reverseFaces) v.Reverse();
                if (v.Count == 3) mesh.Faces.AddFace(v[0], v[1], v[2]);
                else if (v.Count == 4) mesh.Faces.AddFace(v[0], v[1], v[2], v[3]);
                else for (int i = 1; i + 1 < v.Count; i++) mesh.Faces.AddFace(v[0], v[i], v[i + 1]);
            }
            if (hasUv) mesh.TextureCoordinates.AddRange(uv);
            if (hasVn)
            {
                if (reverseFaces) for (int i = 0; i < vn.Length; i++) vn[i] = -vn[i];
                mesh.Normals.AddRange(vn);
            }
            else mesh.Normals.ComputeNormals();
            return mesh;
        }
    }
}
