/*
 * Runs a Gray-Scott reaction-diffusion with one particle per mesh vertex. The constructor seeds A
 * and B from the red and green vertex colours when every vertex has a colour and randomly
 * otherwise, then gives each particle its neighbour list and direction weights. Run advances all
 * particles in two parallel passes per iteration, computing every new value before any is
 * committed, and copies A and B into data trees every recordSteps iterations.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Rhino.Collections;
namespace ELDEREX
{
    /// <summary>
    /// Gray-Scott reaction-diffusion on mesh vertices. Diffusion of A and B is made directional by
    /// tangent-based neighbour weights, and A and B are stored every recordSteps iterations.
    /// </summary>
    public class ReactionDiffusionRecord
    {
        /// <summary>
        /// Returns the current A values after passing them through the licence singleton.
        /// ListA_ReMapped passes these values to MathTools.Scale with bounds 0 and 1.
        /// </summary>
        public List<double> ListA => SingletonLicence.Instance.ApplyLicenceToListDouble(particles.Select(particle => particle.A).ToList(), 1);
        public List<double> ListA_ReMapped => MathTools.Scale(ListA, 0, 1);
        public List<double> ListB => SingletonLicence.Instance.ApplyLicenceToListDouble(particles.Select(particle => particle.B).ToList(), 1);
        public List<double> ListB_ReMapped => MathTools.Scale(ListB, 0, 1);
        /// <summary>
        /// Uses a fixed seed, so random seeding gives the same pattern for the same mesh and limit.
        /// </summary>
        private readonly Random random = new Random(2);
        protected List<ParticleRecord> particles = new List<ParticleRecord>();
        /// <summary>
        /// Per-vertex factor used in the neighbour weights. A value of 1 gives equal weights in
        /// every direction.
        /// </summary>
        private readonly double[] dirFactor;
        public DataTree<double> dt_A;
        public DataTree<double> dt_B;
        public HashSet<int>[] tab_lst_connexions_vertex;
        private int recordSteps = 10;
        public ReactionDiffusionRecord(Mesh mesh, double[] da, double[] db, double[] feed, double[] kill, Vector3d[] tangents, double[] dirFactor, 
                                       double dt, double limit, int arg_recordSteps)
        {
            this.dirFactor = dirFactor;
            int n = mesh.Vertices.Count;
            recordSteps = arg_recordSteps;

            var isMeshColored = false;
            // Colours are used only when there is exactly one per vertex; otherwise seeding is
            // random.
            if (mesh.VertexColors.Count == mesh.Vertices.Count)
            {
                isMeshColored = true;
            }

            tab_lst_connexions_vertex = new HashSet<int>[n];

            for (int i = 0; i < n; i++)
            {
                double a = 1;
                double b = 0;
                if (isMeshColored)
                {
                    a = mesh.VertexColors[i].R / 255.0;
                    b = mesh.VertexColors[i].G / 255.0;
                }
                else
                {
                    // A and B are drawn independently, so a vertex can get A = 0 and B = 0, or A =
                    // 1 and B = 1. Example: limit 0.1 sets B = 1 on about a tenth of the vertices.
                    a = random.NextDouble() < limit ? 0 : 1;
                    b = random.NextDouble() < limit ? 1 : 0;
                }
                particles.Add(new ParticleRecord(a, b, da[i], db[i], feed[i], kill[i], mesh.Vertices[i], dt, this));
            }

            // Must be set before the neighbour pass below, which reads it. All particles must also
            // exist by then, because neighbours are looked up by index.
            tab_lst_connexions_vertex = MeshTools.MeshVertexVertexConnexion(mesh);


            // Each particle writes only its own lists here and reads other particles' positions,
            // which do not change.
            Parallel.For(0, n, i => {
                particles[i].SetNeighboursTest(i, mesh, tangents[i]);
            });
            dt_A = new DataTree<double>();
            dt_B = new DataTree<double>();
        }

        public void Run(int iterations)
        {
            // count restarts at 0 and both trees are replaced on each Run, so only the latest run
            // is kept.
            int count = 0;
            int indexCount = 0;
            dt_A = new DataTree<double>();
            dt_B = new DataTree<double>();
            while (iterations-- > 0)
            {
                // Reaction reads neighbours' A and B while computing the primes. Committing them
                // in a separate pass keeps every particle working from the same previous state.
                Parallel.ForEach(particles,   particle => particle.Reaction());
                Parallel.ForEach(particles, particle => particle.SetValues(count));

                // The state after the first iteration is always recorded. Example: 25 iterations
                // with recordSteps 10 record after counts 0, 10 and 20, into branches 0, 1 and 2.
                // A recordSteps of 0 makes the modulo throw DivideByZeroException.
                if (count % recordSteps == 0)
                {
                    dt_A.AddRange(SingletonLicence.Instance.ApplyLicenceToListDouble(particles.Select(particle => particle.A).ToList(), 1), new GH_Path(indexCount));
                    dt_B.AddRange(SingletonLicence.Instance.ApplyLicenceToListDouble(particles.Select(particle => particle.B).ToList(), 1), new GH_Path(indexCount));
                    indexCount++;
                }
                count++;
            }
        }

        private static double Constrain(double val)
        {
            if (val < 0) return 0;
            if (val > 1) return 1;
            return val;
        }

        protected class ParticleRecord
        {
            private Point3d point;
            private double dxA;
            private double dxB;
            private readonly double f;
            private readonly double k;
            private double weightTotal;
            private double dt;
            private readonly ReactionDiffusionRecord simulation;
            private readonly List<ParticleRecord> neighbours = new List<ParticleRecord>();
            private readonly List<double> weights = new List<double>();
            public double Da { get; set; }
            public double Db { get; set; }
            public double A { get; set; }
            public double B { get; set; }
            public double Aprime { get; set; }
            public double Bprime { get; set; }
            public ParticleRecord(double A, double B, double da, double db, double f, double k, Point3d point, double dt, ReactionDiffusionRecord simulation)
            {
                Da = da;
                Db = db;
                this.A = A;
                this.B = B;
                this.f = f;
                this.k = k;
                this.point = point;
                this.dt = dt;
                this.simulation = simulation;
            }
            public void SetNeighbours(int i, Mesh mesh, Vector3d tangent)
            {
                var a = mesh.Vertices.GetConnectedVertices(i);
                foreach (var item in a)
                {
                    neighbours.Add(simulation.particles[item]);

                    double angle = Vector3d.VectorAngle(simulation.particles[item].point - point, tangent);
                    var dir = simulation.dirFactor[i];
  
                    // The weight is sqrt(sin²θ + d²cos²θ), where θ is the angle to the tangent: it
                    // is 1 across the tangent and |d| along it. Example: d = 0.5 gives a neighbour
                    // along the tangent weight 0.5, so diffusion runs at half strength in that
                    // direction.
                    var dir2 = Math.Sqrt((Math.Sin(angle) * Math.Sin(angle)) + (dir * dir * Math.Cos(angle) * Math.Cos(angle)));
                    weights.Add(dir2);
                    weightTotal += dir2;
                }

            }
            /// <summary>
            /// Computes the same weights as SetNeighbours, but takes neighbours from the
            /// precomputed connexion sets. The constructor calls this method.
            /// </summary>
            public void SetNeighboursTest(int i, Mesh mesh, Vector3d tangent)
            {
                int[] arr = simulation.tab_lst_connexions_vertex[i].ToArray();
                foreach (var item in arr)
                {
                    neighbours.Add(simulation.particles[item]);

                    double angle = Vector3d.VectorAngle(simulation.particles[item].point - point, tangent);
                    var dir = simulation.dirFactor[i];
                    var dir2 = Math.Sqrt((Math.Sin(angle) * Math.Sin(angle)) + (dir * dir * Math.Cos(angle) * Math.Cos(angle)));
                    weights.Add(dir2);
                    weightTotal += dir2;
                }
            }
            /// <summary>
            /// A and B both use the directional weights. A vertex with no
            /// neighbours divides by zero and its values become NaN.
            /// </summary>
            public void Reaction()
            {
                double sumA = 0;
                double sumB = 0;

                for (int i = 0; i < neighbours.Count; i++)
                {
                    var nb = neighbours[i];
                    sumA += nb.A * weights[i];
                    sumB += nb.B * weights[i];
                }
                // Dividing by the weight total makes sumA a weighted mean, so dxA is that mean
                // minus the particle's own value.
                sumA /= weightTotal;
                sumB /= weightTotal;
                dxA = sumA - A;
                dxB = sumB - B;
                double abb = A * B * B;
                // Example: A = 0.5, B = 0.25, f = 0.055, k = 0.062, dt = 1 and no diffusion give
                // A' = 0.49625 and B' = 0.252.
                Aprime = A + (Da * dxA - abb + f * (1 - A)) * dt;
                Bprime = B + (Db * dxB + abb - (k + f) * B) * dt;
            }
            public void SetValues(int count)
            {
                // Clamps both values to [0, 1], so a large dt cannot push them outside that range.
                A = Constrain(Aprime);
                B = Constrain(Bprime);
            }
        }
    }
}
