// Stand-in for RhinoCommon operators and overloads that Rhino3dm lacks: Point3f/Vector3f mixed with
// double-precision values, Point3f.DistanceTo(Point3d) and MeshVertexList.Align.
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Collections;

public static class OperatorsStandIn
{
    extension(Point3f)
    {
        public static Point3d operator +(Point3f point, Vector3d vector) => new Point3d(point) + vector;
        public static Point3d operator -(Point3f point, Vector3d vector) => new Point3d(point) - vector;
        public static Point3d operator *(Point3f point, double t) => new Point3d(point) * t;
    }

    extension(Point3f point)
    {
        public double DistanceTo(Point3d other) => new Point3d(point).DistanceTo(other);
    }

    extension(Vector3f)
    {
        public static Vector3d operator *(Vector3f vector, double t) => new Vector3d(vector) * t;
        public static Vector3d operator *(double t, Vector3f vector) => new Vector3d(vector) * t;
    }

    extension(MeshVertexList vertices)
    {
        /// <summary>Vertices within distance of each other (chained) move to their average; whichVertices limits the ones moved.</summary>
        public bool Align(double distance, IEnumerable<bool> whichVertices = null)
        {
            var which = whichVertices?.ToArray();
            var tree = new RTree();
            int n = vertices.Count;
            bool Moves(int i) => which == null || (i < which.Length && which[i]);
            for (int i = 0; i < n; i++) if (Moves(i)) tree.Insert(vertices[i], i);
            var root = Enumerable.Range(0, n).ToArray();
            int Find(int i) { while (root[i] != i) i = root[i] = root[root[i]]; return i; }
            for (int i = 0; i < n; i++)
            {
                if (!Moves(i)) continue;
                int ii = i;
                tree.Search(new Sphere(vertices[i], distance), (s, e) => root[Find(e.Id)] = Find(ii));
            }
            foreach (var g in Enumerable.Range(0, n).GroupBy(Find).Where(g => g.Count() > 1))
            {
                var c = new Point3d(g.Average(i => vertices[i].X), g.Average(i => vertices[i].Y), g.Average(i => vertices[i].Z));
                foreach (int i in g) vertices.SetVertex(i, c);
            }
            return true;
        }
    }
}
