/*
 * One particle per mesh vertex holds A and B. The constructor triangulates the mesh and pads the
 * tangents, then seeds A=1 everywhere and B=1 on roughly 5% of vertices from a fixed seed. It then
 * builds each particle's neighbour list from MeshTools.MeshVertexVertexConnexion, weighting each
 * neighbour by how its edge lines up with the vertex tangent. Run repeats two parallel passes.
 * First every particle computes Aprime and Bprime from the current A and B. Only after all have
 * finished are the clamped values written back, so no particle reads a half-updated neighbour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System.Threading.Tasks;

namespace ELDEREX
{
    /// <summary>
    /// Gray-Scott style reaction-diffusion over mesh vertices, with diffusion of A and B weighted by
    /// direction.
    /// </summary>
    public class ReactionDiffusion
    {
        /// <summary>
        /// A new list of GH_Number is built in vertex order on each read.
        /// </summary>
        public List<GH_Number> ListA
        {
            get
            {
                return particles.Select(particle => new GH_Number(particle.A)).ToList();
            }
        }
        public List<GH_Number> ListB
        {
            get
            {
                return particles.Select(particle => new GH_Number(particle.B)).ToList();
            }
        }

        /// <summary>
        /// A fixed seed gives the same B seeding for the same vertex count.
        /// </summary>
        readonly Random random = new Random(2);

        protected List<Particle> particles = new List<Particle>();

        private readonly double da;
        private readonly double db;
        /// <summary>
        /// Scales the neighbour weight along the tangent direction; the perpendicular weight stays
        /// at 1.
        /// </summary>
        private readonly double dirFactor;
        /// <summary>
        /// Entry i holds the vertex indices next to vertex i. It must be filled before
        /// SetNeighboursTest runs.
        /// </summary>
        public HashSet<int>[] tab_lst_connexions_vertex;
        public ReactionDiffusion(double da, double db, List<Vector3d> tangents, double dirFactor, Mesh mesh, double feed, double kill)
        {
            // This changes the caller's mesh in place.
            mesh.Faces.ConvertQuadsToTriangles();

            if (tangents == null) tangents = new List<Vector3d>();
            if (tangents.Count == 0)
                tangents.Add(Vector3d.XAxis);

            // Padding repeats the given tangents in a cycle and changes the caller's list.
            // Example: two tangents and five vertices give t0, t1, t0, t1, t0.
            if (tangents.Count < mesh.Vertices.Count)
            {
                int originalCount = tangents.Count;
                for (int i = 0; i < mesh.Vertices.Count - originalCount; i++)
                {
                    tangents.Add(tangents[i]);
                }
            }

            this.da = da;
            this.db = db;
            this.dirFactor = dirFactor;

            int count = mesh.Vertices.Count;

            for (int i = 0; i < count; ++i)
            {
                double A = 1;
                // Each vertex has about a 5% chance of starting with B.
                double B = (random.NextDouble() < 0.05) ? 1 : 0;
                double f = feed; // here we set f and k
                double k = kill;
                // All particles must exist before neighbours are linked, because neighbour lists
                // hold references into particles.
                particles.Add(new Particle(A, B, f, k, mesh.Vertices[i], this));
            }


            tab_lst_connexions_vertex = MeshTools.MeshVertexVertexConnexion(mesh);

            // Each pass writes only to particle i's own lists, so the parallel loop does not share
            // writes.
            System.Threading.Tasks.Parallel.For(0, count, (i) =>
            {
                particles[i].SetNeighboursTest(i, mesh, tangents[i]);
            });
        }

        public void Run(int iterations)
        {
            // Zero or negative iterations leave the state unchanged.
            while (iterations-- > 0)
            {
                Parallel.ForEach(particles, particle =>
                {
                    particle.Reaction();
                });

                // This second pass must wait for the first, or a particle could read a neighbour's
                // A that already holds the next step.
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

        protected class Particle
        {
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

            private readonly List<Particle> neighbours = new List<Particle>();
            private readonly List<double> weights = new List<double>();

            readonly ReactionDiffusion simulation;
            public Particle(double A, double B, double f, double k, Point3d point, ReactionDiffusion simulation)
            {
                this.A = A;
                this.B = B;

                this.f = f;
                this.k = k;
                this.point = point;
                this.simulation = simulation;
            }

            public void SetNeighbours(int i, Mesh mesh, Vector3d tangent)
            {

                var vertexIndices = mesh.Vertices.GetConnectedVertices(i).Where(x => x != i);

                foreach (int ind in vertexIndices)
                {
                    neighbours.Add(simulation.particles[ind]);

                    // Weight b = sqrt(sin²θ + a²cos²θ), where θ is the angle between the edge and
                    // the tangent. Along the tangent b = |a| and across it b = 1. For a = 2 at
                    // 60°: sqrt(0.75 + 1) ≈ 1.32.
                    double angle = Vector3d.VectorAngle(simulation.particles[ind].point - point, tangent);
                    double a = simulation.dirFactor;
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
                    double a = simulation.dirFactor;
                    double b = Math.Sqrt(Math.Sin(angle) * Math.Sin(angle) + (a * a) * Math.Cos(angle) * Math.Cos(angle));
                    weights.Add(b);
                    weightTotal += b;
                }
            }
            /// <summary>
            /// The weighted neighbour average minus the own value gives the diffusion term, and the
            /// update then applies the Gray-Scott reaction with an implied step of 1. The results
            /// go to Aprime and Bprime, not to A and B.
            /// </summary>
            public void Reaction()
            {
                // A and B both use the directional weights.
                double averageA = 0, averageB = 0;

                for (int i = 0; i < neighbours.Count; i++)
                {
                    averageA += neighbours[i].A * weights[i];
                    averageB += neighbours[i].B * weights[i];
                }
                    
                // Dividing by the weight total turns the sum into a weighted average, so weight
                // scale does not matter.
                averageA /= weightTotal;
                averageB /= weightTotal;

                dxA = averageA - A;
                dxB = averageB - B;

                double ABB = A * B * B;
                Aprime = A + simulation.da * dxA - ABB + f * (1 - A);
                Bprime = B + simulation.db * dxB + ABB - (k + f) * B;


            }
            /// <summary>
            /// This computes only the diffusion term that Reaction also computes. Calling it before
            /// ReactionDiffusion gives the same Aprime and Bprime as Reaction.
            /// </summary>
            public void Laplacian()
            {
                double averageA = 0, averageB = 0;

                for (int i = 0; i < neighbours.Count; i++)
                {
                    averageA += neighbours[i].A * weights[i];
                    averageB += neighbours[i].B * weights[i];
                }
                averageA /= weightTotal;
                averageB /= weightTotal;

                dxA = averageA - A;
                dxB = averageB - B;

            }

            public void ReactionDiffusion()
            {
                double ABB = A * B * B;
                Aprime = A + simulation.da * dxA - ABB + f * (1 - A);
                Bprime = B + simulation.db * dxB + ABB - (k + f) * B;
            }
            /// <summary>
            /// Clamping keeps A and B in [0, 1] after each step.
            /// </summary>
            public void SetValues()
            {
                A = ELDEREX.ReactionDiffusion.Constrain(Aprime);
                B = ELDEREX.ReactionDiffusion.Constrain(Bprime);
            }
        }
    }
}
