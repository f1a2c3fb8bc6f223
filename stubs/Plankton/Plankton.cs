// Replacement for the Plankton half-edge mesh library and its PlanktonGh conversions (not served), written from
// the callers: a half-edge view of a Rhino mesh that keeps the mesh's own vertex and face indices.
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Plankton
{
    public class PlanktonXYZ
    {
        public float X, Y, Z;
        public PlanktonXYZ(float x, float y, float z) { X = x; Y = y; Z = z; }
    }

    public class PlanktonVertex
    {
        public float X, Y, Z;
        internal int Outgoing = -1;
    }

    public class PlanktonMesh
    {
        // Half-edge h runs from Start[h] to Start[Next[h]]; Face[h] is -1 on a boundary.
        internal readonly List<int> Start = new List<int>(), Next = new List<int>(), Pair = new List<int>(), Face = new List<int>();
        public PlanktonVertexList Vertices { get; }
        public PlanktonFaceList Faces { get; }

        public PlanktonMesh(Mesh mesh)
        {
            Vertices = new PlanktonVertexList(this);
            Faces = new PlanktonFaceList(this);
            foreach (Point3f p in mesh.Vertices) Vertices.List.Add(new PlanktonVertex { X = p.X, Y = p.Y, Z = p.Z });
            var byEnds = new Dictionary<(int, int), int>();
            for (int f = 0; f < mesh.Faces.Count; f++)
            {
                MeshFace mf = mesh.Faces[f];
                int[] v = mf.IsQuad ? new[] { mf.A, mf.B, mf.C, mf.D } : new[] { mf.A, mf.B, mf.C };
                int first = Start.Count;
                Faces.List.Add(v);
                for (int k = 0; k < v.Length; k++)
                {
                    int h = Start.Count;
                    Start.Add(v[k]); Next.Add(first + (k + 1) % v.Length); Pair.Add(-1); Face.Add(f);
                    byEnds[(v[k], v[(k + 1) % v.Length])] = h;
                }
            }
            int inner = Start.Count;
            for (int h = 0; h < inner; h++)
            {
                if (Pair[h] >= 0) continue;
                int end = Start[Next[h]];
                if (byEnds.TryGetValue((end, Start[h]), out int o) && Pair[o] < 0 && o != h) { Pair[h] = o; Pair[o] = h; continue; }
                // Naked edge: a boundary half-edge (no face, no next) runs the other way.
                Start.Add(end); Next.Add(-1); Pair.Add(h); Face.Add(-1);
                Pair[h] = Start.Count - 1;
            }
            for (int b = inner; b < Start.Count; b++) Vertices.List[Start[b]].Outgoing = b;
            for (int h = 0; h < inner; h++)
                if (Vertices.List[Start[h]].Outgoing < 0) Vertices.List[Start[h]].Outgoing = h;
        }

        // Outgoing half-edges round vertex v, clockwise for counter-clockwise faces, from the boundary one if any.
        internal List<int> Outgoing(int v)
        {
            var list = new List<int>();
            int first = Vertices.List[v].Outgoing, h = first;
            while (h >= 0 && !list.Contains(h))
            {
                list.Add(h);
                if (Face[Pair[h]] < 0) break;
                h = Next[Pair[h]];
            }
            return list;
        }
    }

    public class PlanktonVertexList
    {
        readonly PlanktonMesh mesh;
        internal readonly List<PlanktonVertex> List = new List<PlanktonVertex>();
        internal PlanktonVertexList(PlanktonMesh mesh) { this.mesh = mesh; }

        public int Count => List.Count;
        public PlanktonVertex this[int index] => List[index];
        public int[] GetVertexNeighbours(int v) => mesh.Outgoing(v).Select(h => mesh.Start[mesh.Pair[h]]).ToArray();
        public int[] GetVertexFaces(int v) => mesh.Outgoing(v).Select(h => mesh.Face[h]).ToArray();
        public int GetValence(int v) => mesh.Outgoing(v).Count;
        public bool IsBoundary(int v) => List[v].Outgoing < 0 || mesh.Face[List[v].Outgoing] < 0;
    }

    public class PlanktonFaceList
    {
        readonly PlanktonMesh mesh;
        internal readonly List<int[]> List = new List<int[]>();
        internal PlanktonFaceList(PlanktonMesh mesh) { this.mesh = mesh; }

        public int Count => List.Count;

        public PlanktonXYZ GetFaceCenter(int f)
        {
            int[] v = List[f];
            return new PlanktonXYZ(v.Average(i => mesh.Vertices[i].X), v.Average(i => mesh.Vertices[i].Y), v.Average(i => mesh.Vertices[i].Z));
        }
    }
}

namespace PlanktonGh
{
    using Plankton;

    public static class RhinoSupport
    {
        /// <summary>
        /// Unlike PlanktonGh, which first combines identical vertices of the source mesh and builds
        /// from its topology vertices, this stub leaves the mesh untouched and keeps its vertex
        /// indices, so coincident unwelded vertices stay separate.
        /// </summary>
        public static PlanktonMesh ToPlanktonMesh(this Mesh mesh) => new PlanktonMesh(mesh);
        public static Point3d ToPoint3d(this PlanktonVertex v) => new Point3d(v.X, v.Y, v.Z);
        public static Point3f ToPoint3f(this PlanktonVertex v) => new Point3f(v.X, v.Y, v.Z);
    }
}
