/*
 * Builds a Delaunay triangulation of points in the XY plane by Bowyer–Watson insertion and derives
 * Voronoi edges from it. FromPoints wraps Point3d values in PointDelaunay objects that carry their
 * list index. BowyerWatson inserts those points one at a time, removing and rebuilding
 * TriangleDelaunay objects, each of which computes its circumcircle when built. Triangles and
 * points share state: building a triangle adds it to each vertex's AdjacentTriangles, and Remove
 * takes it out again. Voronoi then joins the circumcentres of triangles that share an edge.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VoronoiLib
{
    /// <summary>
    /// A point of the triangulation (X, Y; Z is only carried along). index is the position of the
    /// point in the list given to FromPoints, -1 for the super triangle and circumcentres.
    /// </summary>
    public class PointDelaunay
    {
        public double X;
        public double Y;
        public double Z;
        public int index;
        /// <summary>
        /// Filled by the TriangleDelaunay constructor and emptied by DelaunayTriangulator.Remove,
        /// so after one triangulation of fresh points it holds exactly the returned triangles that
        /// use this point.
        /// </summary>
        public HashSet<TriangleDelaunay> AdjacentTriangles { get; } = new HashSet<TriangleDelaunay>();

        public PointDelaunay(double x, double y, double z = 0, int arg_index = -1)
        {
            X = x;
            Y = y;
            Z = z;
            index = arg_index;
        }
        public Point3d GetPoint3d()
        {
            return new Point3d(X, Y, Z);
        }
    }

    /// <summary>
    /// Triangle with counter-clockwise vertices, registered in the AdjacentTriangles of each vertex.
    /// </summary>
    public class TriangleDelaunay
    {
        public PointDelaunay[] Vertices { get; } = new PointDelaunay[3];
        public PointDelaunay Circumcenter { get; private set; }
        /// <summary>
        /// Squared distance from Circumcenter to the vertices, compared against squared distances
        /// so no square root is taken.
        /// </summary>
        public double RadiusSquared;

        public TriangleDelaunay(PointDelaunay point1, PointDelaunay point2, PointDelaunay point3)
        {
            Vertices[0] = point1;
            // Clockwise input is reversed so every triangle is counter-clockwise.
            bool ccw = (point2.X - point1.X) * (point3.Y - point1.Y) - (point3.X - point1.X) * (point2.Y - point1.Y) > 0;
            // A zero cross product (collinear input) counts as not counter-clockwise, so points 2
            // and 3 are swapped then too.
            Vertices[1] = ccw ? point2 : point3;
            Vertices[2] = ccw ? point3 : point2;
            // Registration happens here, so every triangle ever built stays listed on its vertices
            // until Remove unregisters it.
            foreach (var v in Vertices)
                v.AdjacentTriangles.Add(this);
            UpdateCircumcircle();
        }

        private void UpdateCircumcircle()
        {
            // Example: counter-clockwise (0,0), (2,0), (0,2) gives dA 0, dB 4, dC 4 and div -8, so
            // the centre is (-8/-8, 8/8) = (1,1) with RadiusSquared 2.
            PointDelaunay p0 = Vertices[0], p1 = Vertices[1], p2 = Vertices[2];
            double dA = p0.X * p0.X + p0.Y * p0.Y;
            double dB = p1.X * p1.X + p1.Y * p1.Y;
            double dC = p2.X * p2.X + p2.Y * p2.Y;
            double div = 2 * (p0.X * (p2.Y - p1.Y) + p1.X * (p0.Y - p2.Y) + p2.X * (p1.Y - p0.Y));
            if (div == 0)
            {
                // Collinear points: an infinite circle, so every later point falls inside.
                Circumcenter = new PointDelaunay((p0.X + p1.X + p2.X) / 3, (p0.Y + p1.Y + p2.Y) / 3);
                RadiusSquared = double.MaxValue;
                return;
            }
            Circumcenter = new PointDelaunay((dA * (p2.Y - p1.Y) + dB * (p0.Y - p2.Y) + dC * (p1.Y - p0.Y)) / div,
                (dA * (p2.X - p1.X) + dB * (p0.X - p2.X) + dC * (p1.X - p0.X)) / -div);
            RadiusSquared = (Circumcenter.X - p0.X) * (Circumcenter.X - p0.X) + (Circumcenter.Y - p0.Y) * (Circumcenter.Y - p0.Y);
        }

        public bool IsPointInsideCircumcircle(PointDelaunay point)
        {
            double d = (point.X - Circumcenter.X) * (point.X - Circumcenter.X) + (point.Y - Circumcenter.Y) * (point.Y - Circumcenter.Y);
            // Strict comparison: a point exactly on the circle does not make the triangle bad,
            // while any finite distance passes when RadiusSquared is double.MaxValue.
            return d < RadiusSquared;
        }

        public bool SharesEdgeWith(TriangleDelaunay triangle)
        {
            // Vertices are compared by reference, as PointDelaunay does not override equality;
            // exactly two common vertices means one common edge, and two distinct objects at equal
            // coordinates never count as shared.
            return Vertices.Count(v => triangle.Vertices.Contains(v)) == 2;
        }
    }

    /// <summary>
    /// Bowyer–Watson triangulation in the XY plane.
    /// </summary>
    public class DelaunayTriangulator
    {
        /// <summary>
        /// Set anew on each BowyerWatson call and read at its end to drop the triangles that touch
        /// the super triangle.
        /// </summary>
        private PointDelaunay[] superVertices;

        public IEnumerable<PointDelaunay> FromPoints(List<Point3d> points)
        {
            List<PointDelaunay> result = new List<PointDelaunay>();
            // The loop index becomes PointDelaunay.index, linking each vertex of a result triangle
            // back to its source point.
            for (int i = 0; i < points.Count; i++)
                result.Add(new PointDelaunay(points[i].X, points[i].Y, points[i].Z, i));
            return result;
        }

        public IEnumerable<TriangleDelaunay> BowyerWatson(IEnumerable<PointDelaunay> points)
        {
            List<PointDelaunay> lst_points = points.ToList();
            HashSet<TriangleDelaunay> triangulation = new HashSet<TriangleDelaunay>();
            // Fewer than three points give an empty set and leave superVertices as it was.
            if (lst_points.Count < 3)
                return triangulation;
            // A super triangle far around all points is removed with its vertices at the end.
            double minX = lst_points.Min(p => p.X), maxX = lst_points.Max(p => p.X);
            double minY = lst_points.Min(p => p.Y), maxY = lst_points.Max(p => p.Y);
            // Example: points spanning 4 by 2 give size 400, so the super triangle reaches 400
            // units out from the centre; the 1e-9 floor keeps coincident input from giving a
            // zero-size triangle.
            double size = Math.Max(Math.Max(maxX - minX, maxY - minY), 1e-9) * 100;
            double cx = (minX + maxX) / 2, cy = (minY + maxY) / 2;
            superVertices = new[] { new PointDelaunay(cx - size, cy - size), new PointDelaunay(cx + size, cy - size), new PointDelaunay(cx, cy + size) };
            triangulation.Add(new TriangleDelaunay(superVertices[0], superVertices[1], superVertices[2]));

            foreach (PointDelaunay point in lst_points)
            {
                // Materialised as a list because the set is changed below while these triangles
                // are still read.
                List<TriangleDelaunay> badTriangles = triangulation.Where(t => t.IsPointInsideCircumcircle(point)).ToList();
                // The hole boundary: edges of bad triangles that no other bad triangle shares.
                List<PointDelaunay[]> boundary = new List<PointDelaunay[]>();
                foreach (TriangleDelaunay t in badTriangles)
                    for (int i = 0; i < 3; i++)
                    {
                        PointDelaunay a = t.Vertices[i], b = t.Vertices[(i + 1) % 3];
                        // An edge lies on the hole boundary when no other bad triangle has both
                        // its endpoints; edges shared by two bad triangles are inside the hole and
                        // are dropped.
                        if (!badTriangles.Any(o => o != t && o.Vertices.Contains(a) && o.Vertices.Contains(b)))
                            boundary.Add(new[] { a, b });
                    }
                // Remove also unregisters each bad triangle from its vertices' AdjacentTriangles.
                foreach (TriangleDelaunay t in badTriangles)
                    Remove(triangulation, t);
                // Each boundary edge joined to the new point gives one triangle, which the
                // constructor orders counter-clockwise and registers.
                foreach (PointDelaunay[] edge in boundary)
                    triangulation.Add(new TriangleDelaunay(point, edge[0], edge[1]));
            }
            // ToList copies the matches first, since removing from a HashSet while enumerating it
            // throws.
            foreach (TriangleDelaunay t in triangulation.Where(t => t.Vertices.Any(v => superVertices.Contains(v))).ToList())
                Remove(triangulation, t);
            return triangulation;
        }

        /// <summary>
        /// Keeps the vertex registrations and the set in step; every triangle leaves the
        /// triangulation through here.
        /// </summary>
        private static void Remove(HashSet<TriangleDelaunay> triangulation, TriangleDelaunay triangle)
        {
            foreach (PointDelaunay v in triangle.Vertices)
                v.AdjacentTriangles.Remove(triangle);
            triangulation.Remove(triangle);
        }
    }

    /// <summary>
    /// Voronoi edges of a cell: the segments joining the circumcentres of neighbouring Delaunay
    /// triangles around a point.
    /// </summary>
    public class Voronoi
    {
        public List<EdgeDelaunay> GenerateEdgesFromDelaunay(IEnumerable<TriangleDelaunay> triangles, PointDelaunay point)
        {
            List<EdgeDelaunay> edges = new List<EdgeDelaunay>();
            List<TriangleDelaunay> lst_triangles = triangles.ToList();
            // Compares every pair of triangles, so the work grows with the square of their count;
            // each pair sharing an edge gives one edge between their circumcentres.
            for (int i = 0; i < lst_triangles.Count; i++)
                for (int j = i + 1; j < lst_triangles.Count; j++)
                    if (lst_triangles[i].SharesEdgeWith(lst_triangles[j]))
                    {
                        EdgeDelaunay edge = new EdgeDelaunay(lst_triangles[i].Circumcenter, lst_triangles[j].Circumcenter);
                        // Contains relies on EdgeDelaunay's Equals to spot an edge already added.
                        if (!edges.Contains(edge))
                            edges.Add(edge);
                    }
            return edges;
        }
    }
}
