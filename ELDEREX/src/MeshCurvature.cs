/*
 * Estimates principal, Gaussian and mean curvature and principal directions at every vertex by
 * fitting a weighted quadratic height field in a local tangent frame. The constructor does all the
 * work at once. It copies the mesh, builds vertex adjacency and an RTree of positions, then runs
 * ComputeCurvature for each vertex. ComputeCurvature gathers neighbours, solves the 6x6 normal
 * equations with SolveSymmetric6x6 and takes the eigenvalues of the resulting shape operator. The
 * Get methods only copy one stored field per vertex.
 */
using System;
using System.Collections.Generic;

using Rhino.Geometry;
using System.Linq;
using System.Diagnostics;
using System.Threading.Tasks;

namespace ELDEREX
{
    public class MeshCurvatureRadius
    {
        Mesh mesh;
        RTree kd;
        /// <summary>
        /// Filled once by the constructor, with one CurvatureResult per vertex index.
        /// </summary>
        CurvatureResult[] tab_curvatures;
        List<Point3f> verts;
        List<Vector3f> normals;
        int[][] tab_tab_neighbourIndices;
        public MeshCurvatureRadius(Mesh arg_mesh, double radius, int maxN, bool useRadius)
        {
            this.mesh = arg_mesh.DuplicateMesh();
            this.tab_curvatures = new CurvatureResult[mesh.Vertices.Count];

            kd = new RTree();
            verts = mesh.Vertices.ToList();
            normals = mesh.Normals.ToList();

            SingletonLog.Instance.AddLog("MeshCurvatureRadius : Mesh with " + mesh.Vertices.Count.ToString() + " vertices");
            Stopwatch watch = new Stopwatch();
            watch.Start();

            tab_tab_neighbourIndices = new int[mesh.Vertices.Count][];
            // This per-vertex adjacency is passed to GetNeighboursIndexes when the sphere search
            // is off or finds too few points.
            tab_tab_neighbourIndices = MeshTools.MeshVertexConnectedVertices(mesh);

            watch.Stop();
            SingletonLog.Instance.AddLog("MeshCurvatureRadius : time for connected vertices HASHSET = " + watch.ElapsedMilliseconds.ToString() + " ms");

            watch.Reset();

            watch.Start();
            for (int i = 0; i < this.verts.Count; i++)
                kd.Insert((Point3d)verts[i], i);
            watch.Stop();
            SingletonLog.Instance.AddLog("MeshCurvatureRadius : Rtree insertion " + watch.ElapsedMilliseconds.ToString() + " ms");

            // Meshes under 1000 vertices are handled sequentially, larger ones with Parallel.For.
            // Each iteration writes only its own slot of tab_curvatures. In the parallel branch,
            // an exception from ComputeCurvature reaches the caller wrapped in an
            // AggregateException.
            if (verts.Count < 1000)
            {
                watch.Reset();
                watch.Start();
                for (int i = 0; i < this.verts.Count; i++)
                {
                    this.tab_curvatures[i] = ComputeCurvature(i, radius, maxN, useRadius);
                }

                watch.Stop();
                SingletonLog.Instance.AddLog("MeshCurvatureRadius : time for curvature= " + watch.ElapsedMilliseconds.ToString() + " ms");
            }
            else
            {
                watch.Reset();
                watch.Start();
                // 🔥 PARALLEL VERSION
                Parallel.For(0, this.verts.Count, i =>
                {
                    this.tab_curvatures[i] = ComputeCurvature(i, radius, maxN, useRadius);
                });
                watch.Stop();

                SingletonLog.Instance.AddLog("MeshCurvatureRadius : time for parallel curvature= " + watch.ElapsedMilliseconds.ToString() + " ms");
            }


        }

        /// <summary>
        /// Each getter returns a new array indexed like the mesh vertices. NeighborCount is the
        /// size of the gathered index list and includes neighbours later skipped by the radius
        /// test.
        /// </summary>
        public int[] GetNeighborCount()
        {
            int[] tab = new int[this.tab_curvatures.Length];
            for (int i = 0; i < this.tab_curvatures.Length; i++)
            {
                tab[i] = this.tab_curvatures[i].NeighborCount;
            }

            return tab;
        }

        public double[] GetGaussianCurvature()
        {
            double[] tab = new double[this.tab_curvatures.Length];
            for (int i = 0; i < this.tab_curvatures.Length; i++)
            {
                tab[i] = this.tab_curvatures[i].Gaussian;
            }

            return tab;
        }

        public double[] GetMeanCurvature()
        {
            double[] tab = new double[this.tab_curvatures.Length];
            for (int i = 0; i < this.tab_curvatures.Length; i++)
            {
                tab[i] = this.tab_curvatures[i].Mean;
            }

            return tab;
        }
        public double[] GetKappa1Curvature()
        {
            double[] tab = new double[this.tab_curvatures.Length];
            for (int i = 0; i < this.tab_curvatures.Length; i++)
            {
                tab[i] = this.tab_curvatures[i].Kappa1;
            }

            return tab;
        }
        public double[] GetKappa2Curvature()
        {
            double[] tab = new double[this.tab_curvatures.Length];
            for (int i = 0; i < this.tab_curvatures.Length; i++)
            {
                tab[i] = this.tab_curvatures[i].Kappa2;
            }

            return tab;
        }
        public Vector3d[] GetDir1()
        {
            Vector3d[] tab = new Vector3d[this.tab_curvatures.Length];
            for (int i = 0; i < this.tab_curvatures.Length; i++)
            {
                tab[i] = this.tab_curvatures[i].Dir1;
            }

            return tab;
        }
        public Vector3d[] GetDir2()
        {
            Vector3d[] tab = new Vector3d[this.tab_curvatures.Length];
            for (int i = 0; i < this.tab_curvatures.Length; i++)
            {
                tab[i] = this.tab_curvatures[i].Dir2;
            }

            return tab;
        }


        /// <summary>
        /// Fits z = a x² + b y² + c xy + d x + e y + f to the neighbours, expressed in the frame
        /// (X, Y, N) centred on the seed vertex. It then reads the curvature of that patch at the
        /// origin. Throws InvalidOperationException when fewer than 6 neighbours are found.
        /// </summary>
        public CurvatureResult ComputeCurvature(int seedVertex,
                                        double radius,
                                        int maxN,
                                        bool useRadius)
        {
            // The fit has 6 unknowns, so maxN is raised to at least 6; for example, 4 becomes 6.
            maxN = Math.Max(6, maxN);

            // --- Neighborhood (Approximation 4-ring) ---
            List<int> indices = new List<int>();
            int maxSearch = 20;
            if (useRadius)
            {
                Sphere s = new Sphere(verts[seedVertex], radius);

                kd.Search(s, (sender, args) =>
                {
                    indices.Add(args.Id);
                });

                // When the sphere holds fewer than 6 vertices, this falls back to adjacency rings
                // asking for 6.
                if (indices.Count < 6)
                {
                    indices = MeshTools.GetNeighboursIndexes(mesh, seedVertex, this.tab_tab_neighbourIndices, 6, maxSearch);
                    if (indices.Count < 6)
                        throw new InvalidOperationException("Not enough neighbors for quadric fit. Indeces count =" + indices.Count.ToString());
                }
            }
            else
            {
                indices = MeshTools.GetNeighboursIndexes(mesh, seedVertex, this.tab_tab_neighbourIndices, maxN, maxSearch);
                if (indices.Count < 6)
                    throw new InvalidOperationException("Not enough neighbors for quadric fit. Indeces count =" + indices.Count.ToString());
            }

            Point3d center = verts[seedVertex];
            Vector3d N = normals[seedVertex];
            N.Unitize();

            // --- Local frame ---
            MeshCurvatureTools.BuildLocalFrame(N, out Vector3d X, out Vector3d Y);



            // --- Weighted Least Squares setup ---
            double[,] A = new double[6, 6];
            double[] B = new double[6];
            double weightSum = 0.0;
            // Smoother weighting
            double sigma = radius / 3.0;

            // In both modes, neighbours farther than radius are dropped here, so radius also
            // bounds the ring search.
            foreach (int n in indices)
            {
                Vector3d d = verts[n] - center;
                double dist = d.Length;
                if (dist > radius) continue;

                // Gaussian weight with sigma = radius/3. A neighbour at distance sigma gets e^-1 ≈
                // 0.37; one at the radius gets e^-9 ≈ 0.0001.
                double w = Math.Exp(-(dist * dist) / (sigma * sigma));
                weightSum += w;

                double x = Vector3d.Multiply(d, X);
                double y = Vector3d.Multiply(d, Y);
                double z = Vector3d.Multiply(d, N);

                double x2 = x * x;
                double y2 = y * y;
                double xy = x * y;

                double[] basis = { x2, y2, xy, x, y, 1.0 };

                // Accumulates A = Σ w·basis·basisᵀ and B = Σ w·basis·z, whose solution minimises
                // the weighted squared height error.
                for (int i = 0; i < 6; i++)
                {
                    B[i] += w * basis[i] * z;
                    for (int j = 0; j < 6; j++)
                    {
                        A[i, j] += w * basis[i] * basis[j];
                    }
                }
            }

            // --- Solve quadratic ---
            double[] q = MeshCurvatureTools.SolveSymmetric6x6(A, B);

            // At the origin, fx = d, fy = e, fxx = 2a, fyy = 2b and fxy = c, which feed the forms
            // below.
            double a = q[0];
            double b = q[1];
            double c = q[2];
            double dCoef = q[3];
            double e = q[4];

            // --- Shape operator ---
            // Formulas based on the first and second fundamental forms for a Monge patch z=f(x,y)
            double E = 1.0 + dCoef * dCoef;
            double F = dCoef * e;
            double G = 1.0 + e * e;

            double L = 2.0 * a / Math.Sqrt(1.0 + dCoef * dCoef + e * e);
            double M = c / Math.Sqrt(1.0 + dCoef * dCoef + e * e);
            double Nn = 2.0 * b / Math.Sqrt(1.0 + dCoef * dCoef + e * e);

            // denom works out to 1 + d² + e², so it is at least 1.
            double denom = E * G - F * F;

            double[,] S = new double[2, 2];
            //// Shape Operator matrix S = I^-1 * II
            S[0, 0] = (L * G - M * F) / denom;
            S[0, 1] = (M * G - Nn * F) / denom;
            S[1, 0] = (M * E - L * F) / denom;
            S[1, 1] = (Nn * E - M * F) / denom;

            // λ = (trace ± √(trace² − 4·det))/2. Example: a = b = 0.5 and c = d = e = 0 give S =
            // identity, trace 2 and det 1, so λ1 = λ2 = 1, K = 1 and H = 1.
            double trace = S[0, 0] + S[1, 1];
            double det = S[0, 0] * S[1, 1] - S[0, 1] * S[1, 0];
            double disc = trace * trace - 4.0 * det;
            // A slightly negative discriminant from rounding is clamped so that Sqrt does not
            // return NaN.
            if (disc < 0) disc = 0;

            double sqrtDisc = Math.Sqrt(disc);

            double lambda1 = 0.5 * (trace + sqrtDisc);
            double lambda2 = 0.5 * (trace - sqrtDisc);

            Vector3d dir1 = Vector3d.Zero;
            Vector3d dir2 = Vector3d.Zero;

            // Compute the principal directions in tangent space
            if (Math.Abs(S[0, 1]) > 1e-12)
            {

                // dir1 takes (lambda1 − S[1,1], S[0,1]) as coordinates along X and Y, normalised.
                // When S[0,1] is near zero, dir1 is X itself.
                double v1 = lambda1 - S[1, 1];
                double v2 = S[0, 1];

                double n1 = Math.Sqrt(v1 * v1 + v2 * v2);
                dir1 = (v1 * X + v2 * Y) / n1;
            }
            else
            {
                dir1 = X;
            }

            // dir2 is perpendicular to both N and dir1, so it lies in the tangent plane.
            dir2 = Vector3d.CrossProduct(N, dir1);
            dir2.Unitize();

            // NaN can still arrive through q when A is singular. Only the eigenvalues are reset to
            // 0.
            if (double.IsNaN(lambda1)) lambda1 = 0.0;
            if (double.IsNaN(lambda2)) lambda2 = 0.0;

            // gaussian
            double K = lambda1 * lambda2;

            //mean
            double H = 0.5 * (lambda1 + lambda2);

            return new CurvatureResult
            {
                Point = center,
                Normal = N,
                Gaussian = K,
                Mean = H,
                Kappa1 = lambda1,
                Kappa2 = lambda2,
                Dir1 = dir1,
                Dir2 = dir2,
                NeighborCount = indices.Count
            };
        }




    }

    /// <summary>
    /// Per-vertex output of ComputeCurvature. Normal is unitized, and Kappa1 ≥ Kappa2 whenever
    /// neither was reset from NaN.
    /// </summary>
    public class CurvatureResult
    {
        public Point3d Point;
        public Vector3d Normal;
        public double Gaussian;
        public double Mean;
        public double Kappa1;
        public double Kappa2;
        public Vector3d Dir1;
        public Vector3d Dir2;
        public int NeighborCount;
    }

    public static class MeshCurvatureTools
    {
        /// <summary>
        /// Returns unit X and Y such that X × Y = N when N is unit. The Z axis is the helper unless
        /// |N.Z| ≥ 0.9; there the X axis is used, so the cross product stays well away from zero.
        /// </summary>
        public static void BuildLocalFrame(Vector3d N,
                                    out Vector3d X,
                                    out Vector3d Y)
        {
            Vector3d helper =
                Math.Abs(N.Z) < 0.9 ? Vector3d.ZAxis : Vector3d.XAxis;

            X = Vector3d.CrossProduct(N, helper);
            X.Unitize();

            Y = Vector3d.CrossProduct(N, X);
            Y.Unitize();
        }



        /// <summary>
        /// Gaussian elimination with partial pivoting runs on copies, leaving A and B unchanged,
        /// and does not rely on symmetry. A zero pivot gives infinite or NaN entries rather than an
        /// exception.
        /// </summary>
        public static double[] SolveSymmetric6x6(double[,] A, double[] B)
        {
            int n = 6;
            double[,] a = new double[n, n];
            double[] b = new double[n];
            for (int i = 0; i < n; i++) { b[i] = B[i]; for (int j = 0; j < n; j++) a[i, j] = A[i, j]; }
            for (int i = 0; i < n; i++)
            {
                int pivot = i;
                // The row with the largest absolute value in column i is swapped up, in both a and
                // b.
                for (int j = i + 1; j < n; j++) if (Math.Abs(a[j, i]) > Math.Abs(a[pivot, i])) pivot = j;
                for (int j = 0; j < n; j++) { var t = a[i, j]; a[i, j] = a[pivot, j]; a[pivot, j] = t; }
                var tb = b[i]; b[i] = b[pivot]; b[pivot] = tb;
                for (int j = i + 1; j < n; j++) { double f = a[j, i] / a[i, i]; for (int k = i; k < n; k++) a[j, k] -= f * a[i, k]; b[j] -= f * b[i]; }
            }
            double[] x = new double[n];
            // Back substitution from the last row up: each x[i] uses the already solved x[j] for j
            // > i.
            for (int i = n - 1; i >= 0; i--) { double s = 0; for (int j = i + 1; j < n; j++) s += a[i, j] * x[j]; x[i] = (b[i] - s) / a[i, i]; }
            return x;
        }



    }

}
