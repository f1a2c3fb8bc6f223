/*
 * Runs the same neighbour-weighted Gray-Scott scheme as ReactionDiffusion, but each vertex has its
 * own da, db, feed, kill, tangent and directional factor, and dt scales every update. Starting
 * values come from vertex colours when every vertex has one, and otherwise from random draws at
 * rate limit. Run alternates a parallel compute pass and a parallel write-back pass. ListA and
 * ListB pass the raw values through SingletonLicence.Instance.ApplyLicenceToListDouble. The
 * _ReMapped variants hand that result to MathTools.Scale with bounds 0 and 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace ELDEREX
{
    public class ReactionDiffusionExtended
    {
        public List<double> ListA
        {
            get
            {
                return SingletonLicence.Instance.ApplyLicenceToListDouble(particles.Select(particle => particle.A).ToList(), 1);
            }
        }
        public List<double> ListA_ReMapped
        {
            get
            {
                return MathTools.Scale(this.ListA, 0, 1);
            }
        }
        public List<double> ListB
        {
            get
            {
                return SingletonLicence.Instance.ApplyLicenceToListDouble(particles.Select(particle => particle.B).ToList(), 1);
            }
        }

        public List<double> ListB_ReMapped
        {
            get
            {
                return MathTools.Scale(this.ListB, 0, 1);
            }
        }

        /// <summary>
        /// A fixed seed repeats the random start for the same mesh and limit.
        /// </summary>
        readonly Random random = new Random(2);

        protected List<ParticleExtended> particles = new List<ParticleExtended>();

        /// <summary>
        /// Entry i sets the weight shape for the neighbours of vertex i.
        /// </summary>
        private readonly double[] dirFactor;
        public HashSet<int>[] tab_lst_connexions_vertex;
        /// <summary>
        /// Every per-vertex array is indexed by vertex, so each needs at least as many entries as
        /// the mesh has vertices.
        /// </summary>
        public ReactionDiffusionExtended(
            Mesh mesh,
            double[] da,
            double[] db,
            double[] feed,
            double[] kill,
            Vector3d[] tangents,
            double[] dirFactor,
            double dt,
            double limit)
        {
            this.dirFactor = dirFactor;

            int count = mesh.Vertices.Count;
            bool meshIsVertexColored = false;

            // Colours are used only when their count matches the vertex count exactly.
            if (mesh.VertexColors.Count == mesh.Vertices.Count)
            {
                meshIsVertexColored = true;
            }
            tab_lst_connexions_vertex = new HashSet<int>[count];

            

            for (int i = 0; i < count; ++i)
            {
                double A = 1;
                double B = 0;

                if (meshIsVertexColored)
                {
                    // The red channel maps to A and the green channel to B over 0 to 1. Example: R
                    // = 128 gives A ≈ 0.502.
                    A = (double)mesh.VertexColors[i].R / (byte.MaxValue);
                    B = (double)mesh.VertexColors[i].G / (byte.MaxValue);
                }
                else
                {
                    // Two separate draws are made: A starts at 0 with probability limit, and B
                    // starts at 1 with probability limit.
                    A = (random.NextDouble() < limit) ? 0 : 1;
                    B = (random.NextDouble() < limit) ? 1 : 0;
                }

                particles.Add(new ParticleExtended(A, B, da[i], db[i], feed[i], kill[i], mesh.Vertices[i], dt, this));
            }


            tab_lst_connexions_vertex = MeshTools.MeshVertexVertexConnexion(mesh);

            // The connection table must be built before this point, since SetNeighboursTest reads
            // it.
            System.Threading.Tasks.Parallel.For(0, count, (i) =>
            {
                particles[i].SetNeighboursTest(i, mesh, tangents[i]);
            });

        }

        public void Run(int iterations)
        {
            while (iterations-- > 0)
            {
                Parallel.ForEach(particles, particle =>
                {
                    particle.Reaction();
                });

                Parallel.ForEach(particles, particle =>
                {
                    particle.SetValues();
                });
            }
        }

        private static double Constrain(double val)
        {
            if (val < 0) return 0;
            if (val > 1) return 1;
            return val;
        }

        protected class ParticleExtended
        {
            public double Da { get; set; }
            public double Db { get; set; }
            public double A { get; set; }
            public double B { get; set; }

            public double Aprime { get; set; }
            public double Bprime { get; set; }

            private Point3d point;

            private double dxA;
            private double dxB;

            private readonly double f;
            private readonly double k;

            private double weightTotal;

            private double dt;

            private readonly List<ParticleExtended> neighbours = new List<ParticleExtended>();
            private readonly List<double> weights = new List<double>();

            readonly ReactionDiffusionExtended simulation;
            public ParticleExtended(double A, double B, double da, double db, double f, double k, Point3d point, double dt, ReactionDiffusionExtended simulation)
            {
                this.Da = da;
                this.Db = db;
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
                foreach (int ind in mesh.Vertices.GetConnectedVertices(i))
                {
                    neighbours.Add(simulation.particles[ind]);

                    double angle = Vector3d.VectorAngle(simulation.particles[ind].point - point, tangent);
                    // The weight shape comes from the vertex being updated, not from the
                    // neighbour.
                    double a = simulation.dirFactor[i];
                    double b = Math.Sqrt(Math.Sin(angle) * Math.Sin(angle) + (a * a) * Math.Cos(angle) * Math.Cos(angle));
                    weights.Add(b);
                    weightTotal += b;
                }
            }
            public void SetNeighboursTest(int i, Mesh mesh, Vector3d tangent)
            {
                foreach (int ind in simulation.tab_lst_connexions_vertex[i].ToArray())
                {
                    neighbours.Add(simulation.particles[ind]);

                    double angle = Vector3d.VectorAngle(simulation.particles[ind].point - point, tangent);
                    double a = simulation.dirFactor[i];
                    double b = Math.Sqrt(Math.Sin(angle) * Math.Sin(angle) + (a * a) * Math.Cos(angle) * Math.Cos(angle));
                    weights.Add(b);
                    weightTotal += b;
                }
            }
            /// <summary>
            /// This is an explicit Euler step of size dt. Example with f = 0.055, k = 0.062, dt =
            /// 1, A = B = 1 and flat neighbours: A' = 1 − 1 = 0 and B' = 1 + 1 − 0.117 = 1.883,
            /// which SetValues clamps to 1.
            /// </summary>
            public void Reaction()
            {
                double averageA = 0, averageB = 0;

                for (int i = 0; i < neighbours.Count; i++)
                {
                    averageA += neighbours[i].A * weights[i];
                    averageB += neighbours[i].B * weights[i];
                }

                // The weighted sum becomes a weighted average before subtracting the own value.
                averageA /= weightTotal;
                averageB /= weightTotal;

                dxA = averageA - A;
                dxB = averageB - B;

                double ABB = A * B * B;
                Aprime = A + (Da * dxA - ABB + f * (1 - A)) * dt;
                Bprime = B + (Db * dxB + ABB - (k + f) * B) * dt;
            }

            /// <summary>
            /// Runs only after every particle's Reaction, and limits both fields to [0, 1].
            /// </summary>
            public void SetValues()
            {
                A = ReactionDiffusionExtended.Constrain(Aprime);
                B = ReactionDiffusionExtended.Constrain(Bprime);
            }
        }
    }
}
