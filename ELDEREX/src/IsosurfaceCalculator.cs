using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace ELDEREX
{
    /// <summary>
    /// Iso-surface extraction on an nx*ny*nz grid of samples spanning a box (values indexed
    /// i + nx*(j + ny*k)). Normals point toward higher values. Capping adds a virtual layer of
    /// samples outside the box (above the iso value for CapLowerValues, below it for
    /// CapHigherValues), so the lower or higher region is closed by flat caps on the box sides.
    /// </summary>
    public static class IsosurfaceCalculator
    {
        /// <summary>
        /// values must hold at least nx*ny*nz entries in the documented order; a shorter list makes
        /// construction throw ArgumentOutOfRangeException.
        /// </summary>
        public static Mesh ComputeIsoSurfaceMarchingCubes(List<double> values, Box box, int nx, int ny, int nz, double iso, bool merge, BoxSideCapMode cap)
            => new Grid(i => values[i], box, nx, ny, nz, iso, cap).MarchingCubes(merge);
        public static Mesh ComputeIsoSurfaceMarchingCubes(Func<Point3d, double> field, Box box, int nx, int ny, int nz, double iso, bool merge, BoxSideCapMode cap)
            => Grid.FromField(field, box, nx, ny, nz, iso, cap).MarchingCubes(merge);
        public static Mesh ComputeIsoSurfaceTetrahedral(List<double> values, Box box, int nx, int ny, int nz, double iso, bool merge, BoxSideCapMode cap)
            => new Grid(i => values[i], box, nx, ny, nz, iso, cap).Tetrahedra(merge);
        public static Mesh ComputeIsoSurfaceTetrahedral(Func<Point3d, double> field, Box box, int nx, int ny, int nz, double iso, bool merge, BoxSideCapMode cap)
            => Grid.FromField(field, box, nx, ny, nz, iso, cap).Tetrahedra(merge);
        /// <summary>
        /// style 0 places each vertex at the mean of its cell's edge crossings and 1 at the cell
        /// centre; values in between blend the two.
        /// </summary>
        public static Mesh ComputeNaiveSurfaceNets(List<double> values, Box box, int nx, int ny, int nz, double iso, double style, BoxSideCapMode cap)
            => new Grid(i => values[i], box, nx, ny, nz, iso, cap).SurfaceNets(style);
        public static Mesh ComputeNaiveSurfaceNets(Func<Point3d, double> field, Box box, int nx, int ny, int nz, double iso, double style, BoxSideCapMode cap)
            => Grid.FromField(field, box, nx, ny, nz, iso, cap).SurfaceNets(style);

        // Cube corners are numbered dx + 2*dy + 4*dz; each face lists its corners counter-clockwise
        // seen from outside the cube.
        static readonly int[][] CubeFaces = { new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 } };
        // Six tetrahedra sharing the 0-7 diagonal; neighbouring cubes split their common faces alike.
        static readonly int[][] Tets = { new[] { 0, 1, 3, 7 }, new[] { 0, 1, 5, 7 }, new[] { 0, 2, 3, 7 }, new[] { 0, 2, 6, 7 }, new[] { 0, 4, 5, 7 }, new[] { 0, 4, 6, 7 } };

        class Grid
        {
            /// <summary>
            /// NX, NY, NZ include one virtual layer on each side. Cells lo..hi are visited per
            /// axis, and cell (i, j, k) spans samples i..i+1 of the padded grid.
            /// </summary>
            readonly int nx, ny, nz, NX, NY, NZ, lo;
            readonly int[] hi;
            readonly double[] f;
            readonly Box box;
            /// <summary>
            /// Maps an edge key to its vertex index, so neighbouring cells reuse crossing points
            /// when merging.
            /// </summary>
            readonly Dictionary<long, int> map = new Dictionary<long, int>();
            readonly Mesh mesh = new Mesh();
            readonly bool flip;
            bool merge = true;

            public Grid(Func<int, double> value, Box box, int nx, int ny, int nz, double iso, BoxSideCapMode cap)
            {
                this.box = box; this.nx = nx; this.ny = ny; this.nz = nz;
                // For nx = ny = nz = 10 the padded grid holds 12^3 = 1728 samples.
                NX = nx + 2; NY = ny + 2; NZ = nz + 2;
                f = new double[NX * NY * NZ];
                // Samples are stored relative to the iso value, so the sign alone separates below
                // (< 0) from not below. The pad sits at an extreme on the side opposite the region
                // being closed.
                double pad = cap == BoxSideCapMode.CapLowerValues ? double.MaxValue : double.MinValue;
                for (int k = 0; k < NZ; k++)
                    for (int j = 0; j < NY; j++)
                        for (int i = 0; i < NX; i++)
                        {
                            bool real = i > 0 && j > 0 && k > 0 && i <= nx && j <= ny && k <= nz;
                            f[Id(i, j, k)] = real ? value(i - 1 + nx * (j - 1 + ny * (k - 1))) - iso : pad;
                        }
                // Without capping only the cells between real samples are used.
                lo = cap == BoxSideCapMode.None ? 1 : 0;
                // For nx = 10, cells 1..9 are visited without capping (the 9 cells between real
                // samples) and 0..10 with it (11 cells, the outer ones touching the pad).
                hi = cap == BoxSideCapMode.None ? new[] { nx - 1, ny - 1, nz - 1 } : new[] { nx, ny, nz };
                // A closed higher region keeps its normals outside.
                flip = cap == BoxSideCapMode.CapHigherValues;
            }

            public static Grid FromField(Func<Point3d, double> field, Box box, int nx, int ny, int nz, double iso, BoxSideCapMode cap)
            {
                double[] v = new double[nx * ny * nz];
                for (int k = 0; k < nz; k++)
                    for (int j = 0; j < ny; j++)
                        for (int i = 0; i < nx; i++)
                            v[i + nx * (j + ny * k)] = field(At(box, i, j, k, nx, ny, nz));
                return new Grid(i => v[i], box, nx, ny, nz, iso, cap);
            }

            /// <summary>
            /// Needs nx, ny and nz of at least 2; with 1 the fraction is 0/0.
            /// </summary>
            static Point3d At(Box box, int i, int j, int k, int nx, int ny, int nz)
                => box.Plane.PointAt(box.X.ParameterAt(i / (nx - 1.0)), box.Y.ParameterAt(j / (ny - 1.0)), box.Z.ParameterAt(k / (nz - 1.0)));

            int Id(int i, int j, int k) => i + NX * (j + NY * k);
            /// <summary>
            /// Decodes the padded id back into i, j, k.
            /// </summary>
            bool IsPad(int id) { int i = id % NX, j = id / NX % NY, k = id / (NX * NY); return i == 0 || j == 0 || k == 0 || i > nx || j > ny || k > nz; }
            /// <summary>
            /// Shifted by one to undo the pad; pad ids map just outside the box.
            /// </summary>
            Point3d Pos(int id) => At(box, id % NX - 1, id / NX % NY - 1, id / (NX * NY) - 1, nx, ny, nz);
            /// <summary>
            /// Corner bits: bit 0 adds to i, bit 1 to j and bit 2 to k, so corner 6 is (i, j+1,
            /// k+1).
            /// </summary>
            int Corner(int i, int j, int k, int c) => Id(i + (c & 1), j + (c >> 1 & 1), k + (c >> 2));
            // Fills the sample ids of cell (i, j, k) and returns the mask of its corners below the iso value.
            int Corners(int i, int j, int k, int[] c)
            {
                int mask = 0;
                for (int n = 0; n < 8; n++) { c[n] = Corner(i, j, k, n); if (f[c[n]] < 0) mask |= 1 << n; }
                return mask;
            }

            // The crossing point on edge a-b; a crossing with a virtual sample, or at a sample equal
            // to the iso value, sits on that real sample.
            long Key(int a, int b)
            {
                // Collapsing such an edge onto one sample makes every edge through that sample
                // share one key, and thus one vertex.
                if (IsPad(a) || f[b] == 0) a = b; else if (IsPad(b) || f[a] == 0) b = a;
                // Encodes the unordered pair. long is needed because f.Length squared exceeds the
                // int range above 46341 samples; with 1728 samples, edge (5, 17) gives 5 * 1728 +
                // 17 = 8657.
                return a < b ? (long)a * f.Length + b : (long)b * f.Length + a;
            }
            Point3d Crossing(int a, int b)
            {
                if (IsPad(a)) return Pos(b);
                if (IsPad(b)) return Pos(a);
                // Only called across a sign change, so f[a] - f[b] is non-zero and t lies in [0,
                // 1]; f[a] = -1 and f[b] = 3 give t = 0.25.
                double t = f[a] / (f[a] - f[b]);
                return Pos(a) + (Pos(b) - Pos(a)) * t;
            }

            int Vertex(long key, Func<Point3d> p)
            {
                // The point is computed lazily, only for keys not seen yet; without merging every
                // call adds a new vertex.
                if (merge && map.TryGetValue(key, out int v)) return v;
                v = mesh.Vertices.Add(p());
                if (merge) map[key] = v;
                return v;
            }

            // Adds a polygon given by crossing edges (pairs of sample ids), dropping repeated points.
            void Polygon(List<int[]> edges)
            {
                var keys = new List<long>();
                var used = new List<int[]>();
                foreach (var e in edges)
                {
                    long key = Key(e[0], e[1]);
                    // Consecutive edges collapsed onto the same sample give a single point.
                    if (keys.Count > 0 && keys[keys.Count - 1] == key) continue;
                    keys.Add(key); used.Add(e);
                }
                // The same applies to the wrap-around from the last point to the first.
                if (keys.Count > 1 && keys[0] == keys[keys.Count - 1]) { keys.RemoveAt(keys.Count - 1); used.RemoveAt(used.Count - 1); }
                if (keys.Count < 3) return;
                if (flip) { keys.Reverse(); used.Reverse(); }
                int v0 = -1;
                // Fans out from the first point; triangles that touch a repeated point are
                // skipped.
                for (int i = 1; i < keys.Count - 1; i++)
                {
                    int a = i, b = i + 1;
                    if (keys[a] == keys[0] || keys[b] == keys[0] || keys[a] == keys[b]) continue;
                    // With merging the fan centre is created once; without it each triangle gets
                    // its own copy.
                    if (!merge || v0 < 0) v0 = Vertex(keys[0], () => Crossing(used[0][0], used[0][1]));
                    int va = Vertex(keys[a], () => Crossing(used[a][0], used[a][1]));
                    int vb = Vertex(keys[b], () => Crossing(used[b][0], used[b][1]));
                    mesh.Faces.AddFace(v0, va, vb);
                }
            }

            Mesh Finish()
            {
                mesh.Normals.ComputeNormals();
                // SurfaceNets adds a vertex for every crossed cell, and some of these get no face;
                // Compact drops them.
                mesh.Compact();
                return mesh;
            }

            public Mesh MarchingCubes(bool merge)
            {
                this.merge = merge;
                int[] c = new int[8];
                var next = new Dictionary<int, int>();
                for (int k = lo; k <= hi[2]; k++)
                    for (int j = lo; j <= hi[1]; j++)
                        for (int i = lo; i <= hi[0]; i++)
                        {
                            int mask = Corners(i, j, k, c);
                            if (mask == 0 || mask == 255) continue;
                            next.Clear();
                            // On each face the iso segments run from where the boundary leaves the
                            // lower region to where it comes back; ambiguous faces join their lower
                            // corners when the face average is below the iso value.
                            foreach (var q in CubeFaces)
                            {
                                // Walking the face counter-clockwise, an exit is an edge from a
                                // lower to a non-lower corner and an entry is the reverse. A face
                                // has as many exits as entries, from zero to two.
                                var exits = new List<int>(); var entries = new List<int>();
                                for (int e = 0; e < 4; e++)
                                {
                                    bool b0 = (mask >> q[e] & 1) == 1, b1 = (mask >> q[(e + 1) % 4] & 1) == 1;
                                    if (b0 && !b1) exits.Add(e); else if (!b0 && b1) entries.Add(e);
                                }
                                if (exits.Count == 0) continue;
                                bool joined = f[c[q[0]]] + f[c[q[1]]] + f[c[q[2]]] + f[c[q[3]]] < 0;
                                foreach (int e in exits)
                                {
                                    int to = entries[0];
                                    if (exits.Count == 2) to = joined ? (e + 1) % 4 : (e + 3) % 4;
                                    // Each cube edge lies on two faces, exiting on one and
                                    // entering on the other, so the segments link into closed
                                    // loops around the cube.
                                    next[EdgeId(q, e)] = EdgeId(q, to);
                                }
                            }
                            while (next.Count > 0)
                            {
                                var loop = new List<int[]>();
                                int start = 0; foreach (int s in next.Keys) { start = s; break; }
                                int cur = start;
                                // The edge id splits back into its two corner numbers.
                                do { loop.Add(new[] { c[cur / 8], c[cur % 8] }); int nx2 = next[cur]; next.Remove(cur); cur = nx2; }
                                while (cur != start && next.ContainsKey(cur));
                                // The loop turns around the lower region, so it is reversed to face
                                // the higher values.
                                loop.Reverse();
                                Polygon(loop);
                            }
                        }
                return Finish();
            }
            /// <summary>
            /// Edge ids are min*8 + max of the corner numbers: corners 2 and 6 give 22.
            /// </summary>
            static int EdgeId(int[] q, int e) { int a = q[e], b = q[(e + 1) % 4]; return Math.Min(a, b) * 8 + Math.Max(a, b); }

            public Mesh Tetrahedra(bool merge)
            {
                this.merge = merge;
                int[] c = new int[8];
                for (int k = lo; k <= hi[2]; k++)
                    for (int j = lo; j <= hi[1]; j++)
                        for (int i = lo; i <= hi[0]; i++)
                        {
                            Corners(i, j, k, c);
                            foreach (var t in Tets)
                            {
                                var below = new List<int>(); var above = new List<int>();
                                foreach (int n in t) (f[c[n]] < 0 ? below : above).Add(c[n]);
                                // A tetrahedron with all corners on one side holds no surface.
                                if (below.Count == 0 || above.Count == 0) continue;
                                var poly = new List<int[]>();
                                // One lone corner gives a triangle; a two-two split gives a quad
                                // whose edge order runs round its perimeter.
                                if (below.Count == 1) foreach (int a in above) poly.Add(new[] { below[0], a });
                                else if (above.Count == 1) foreach (int b in below) poly.Add(new[] { b, above[0] });
                                else poly.AddRange(new[] { new[] { below[0], above[0] }, new[] { below[0], above[1] }, new[] { below[1], above[1] }, new[] { below[1], above[0] } });
                                // Orientation: the normal must point from the lower to the higher corners.
                                Point3d p0 = Crossing(poly[0][0], poly[0][1]), p1 = Crossing(poly[1][0], poly[1][1]), p2 = Crossing(poly[2][0], poly[2][1]);
                                Vector3d d = Vector3d.Zero;
                                foreach (int a in above) d += (Vector3d)Pos(a) / above.Count;
                                foreach (int b in below) d -= (Vector3d)Pos(b) / below.Count;
                                // The polygon is reversed when its normal points toward the lower
                                // corners; Polygon then applies flip.
                                if (Vector3d.CrossProduct(p1 - p0, p2 - p0) * d < 0) poly.Reverse();
                                Polygon(poly);
                            }
                        }
                return Finish();
            }

            public Mesh SurfaceNets(double style)
            {
                style = MathTools.Clamp(style, 0, 1);
                int[] n3 = { NX, NY, NZ };
                // Holds the vertex index + 1 per cell, so 0 means the cell has no vertex.
                int[] cell = new int[f.Length];
                int[] c = new int[8];
                for (int k = lo; k <= hi[2]; k++)
                    for (int j = lo; j <= hi[1]; j++)
                        for (int i = lo; i <= hi[0]; i++)
                        {
                            int mask = Corners(i, j, k, c);
                            if (mask == 0 || mask == 255) continue;
                            Vector3d sum = Vector3d.Zero, centre = Vector3d.Zero;
                            // count is above 0 because the mask is mixed, and real is at least 1
                            // because every visited cell has at least one real corner.
                            int count = 0, real = 0;
                            for (int a = 0; a < 8; a++)
                            {
                                if (!IsPad(c[a])) { centre += (Vector3d)Pos(c[a]); real++; }
                                for (int b = 1; b < 8; b <<= 1)
                                    if ((a & b) == 0 && ((mask >> a) & 1) != ((mask >> (a | b)) & 1)) { sum += (Vector3d)Crossing(c[a], c[a | b]); count++; }
                            }
                            // The style factor blends the averaged crossing toward the cell centre
                            // (the centre of its real samples for a cell of the outer layer).
                            Point3d p = (Point3d)(sum / count * (1 - style) + centre / real * style);
                            cell[Id(i, j, k)] = mesh.Vertices.Add(p) + 1;
                        }
                // Id offsets for one step along i, j and k.
                int[] step = { 1, NX, NX * NY };
                for (int k = 0; k < NZ; k++)
                    for (int j = 0; j < NY; j++)
                        for (int i = 0; i < NX; i++)
                        {
                            int id = Id(i, j, k);
                            int[] g = { i, j, k };
                            for (int d = 0; d < 3; d++)
                            {
                                int u = (d + 1) % 3, w = (d + 2) % 3;
                                // The four cells around edge id -> id + step[d] must all lie in range.
                                if (g[d] < lo || g[d] > hi[d] || g[u] - 1 < lo || g[u] > hi[u] || g[w] - 1 < lo || g[w] > hi[w]) continue;
                                bool b0 = f[id] < 0, b1 = f[id + step[d]] < 0;
                                if (b0 == b1) continue;
                                // These are the four cells around edge id -> id + step[d] in the
                                // u-w plane, taken in cyclic order.
                                int c00 = cell[id - step[u] - step[w]], c10 = cell[id - step[w]], c11 = cell[id], c01 = cell[id - step[u]];
                                // If a neighbour has no vertex (all its corners on one side), the
                                // quad is left out.
                                if (c00 == 0 || c10 == 0 || c11 == 0 || c01 == 0) continue;
                                // The winding depends on which end of the edge is below, so the
                                // quad faces the higher values; flip reverses it.
                                if (b0 ^ flip) mesh.Faces.AddFace(c00 - 1, c10 - 1, c11 - 1, c01 - 1);
                                else mesh.Faces.AddFace(c01 - 1, c11 - 1, c10 - 1, c00 - 1);
                            }
                        }
                return Finish();
            }
        }
    }
}
