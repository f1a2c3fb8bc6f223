/*
 * Sums sine waves emitted by a set of planes into one scalar per mesh vertex. Each SpinodoidPlane
 * gives a sine of the vertex's signed distance to the plane and a falloff weight from its distance
 * to the plane origin. SpinodoidPlanes queries a point-cloud index around each plane origin with
 * that plane's radius and adds value times weight into the vertex's slot. The planes can be
 * processed sequentially or in parallel.
 */
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Geometry.Delaunay;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Grasshopper.Kernel.Geometry.SpatialSearch;
using System.Threading.Tasks;
using Rhino.Geometry.Intersect;

namespace ELDEREX
{
    public class SpinodoidPlanes
    {
        private List<SpinodoidPlane> lst_Spinodoids;

        /// <summary>
        /// Every list is indexed in step with planes, so each needs at least planes.Count entries.
        /// The power value is shared by all planes.
        /// </summary>
        public SpinodoidPlanes(List<Plane> planes,List<double> wavelength,List<double> phase,List<double> amplitudes,List<double> radiuses,double power)
        {
            lst_Spinodoids = new List<SpinodoidPlane>();

            for (int i = 0; i < planes.Count; i++)
            {
                lst_Spinodoids.Add(new SpinodoidPlane(planes[i],phase[i],amplitudes[i],wavelength[i],radiuses[i],power));
            }
        }

        public double[] WeightsSinus(Mesh arg_mesh, bool parallel)
        {
            int vertexCount = arg_mesh.Vertices.Count;
            double[] out_tab_weightsVertex = new double[vertexCount];
            double[] out_tab_mult = new double[vertexCount];

            var cloud = new CloudIndex3d(arg_mesh.Vertices.ToList());

            if (parallel)
            {
                // Different planes can reach the same vertex, so the lock keeps concurrent
                // additions from being lost.
                object accumulationLock = new object();
                System.Threading.Tasks.Parallel.For(0, lst_Spinodoids.Count, (index) =>
                {
                    var spinodoid = lst_Spinodoids[index];
                    // Only the indexes returned for the plane origin and radiusMax receive a
                    // contribution from this plane.
                    var closestVertices = cloud.GetClosestIndexes(spinodoid.plane.Origin, spinodoid.radiusMax);

                    foreach (var vertexIndex in closestVertices)
                    {
                        var weightsSinus = spinodoid.ValueSinusAt(arg_mesh.Vertices[vertexIndex]);

                        lock (accumulationLock)
                        {
                            // The result is an unnormalised sum of sine times weight. A vertex
                            // returned by no plane's query stays 0.
                            out_tab_weightsVertex[vertexIndex] += weightsSinus.Item1 * weightsSinus.Item2;
                            out_tab_mult[vertexIndex] += weightsSinus.Item2;
                        }
                    }
                });
            }
            else
            {
                for (int i = 0; i < lst_Spinodoids.Count; i++)
                {
                    var spinodoid = lst_Spinodoids[i];
                    var closestVertices = cloud.GetClosestIndexes(spinodoid.plane.Origin, spinodoid.radiusMax);

                    foreach (var vertexIndex in closestVertices)
                    {
                        var weightsSinus = spinodoid.ValueSinusAt(arg_mesh.Vertices[vertexIndex]);

                        out_tab_weightsVertex[vertexIndex] += weightsSinus.Item1 * weightsSinus.Item2;
                        out_tab_mult[vertexIndex] += weightsSinus.Item2;
                    }
                }
            }

            return out_tab_weightsVertex;
        }
    }
    public class SpinodoidPlane
    {
        public Plane plane;
        private double phaseM;
        private double amplitude;
        private double wavelengthM;

        public double radiusMax;
        private double power;
        public SpinodoidPlane(Plane arg_plane,double arg_phase,double arg_amplitude,double arg_wavelength, double arg_maxRadius,double arg_power)
        {
            plane = arg_plane;
            // Phase is given as a fraction of a wavelength and wavelengthM is the angular
            // wavenumber 2π/λ. E.g. λ 4 and phase 0.25 give phaseM 1 and wavelengthM π/2, so a
            // point at signed distance 3 yields sin(2 · π/2) = 0.
            phaseM = arg_phase * arg_wavelength;
            amplitude = arg_amplitude;
            wavelengthM = 2.0 * Math.PI / arg_wavelength;
            radiusMax = arg_maxRadius;
            power = arg_power;
        }
        public Tuple<double, double> ValueSinusAt(Point3d point)
        {
            // The wave follows the signed distance along the plane normal, while the falloff uses
            // the straight distance to the origin as a ratio of radiusMax passed to BumpPower.
            double distanceSigned = plane.DistanceTo(point);
            double distanceAbs = plane.Origin.DistanceTo(point);
            double radiusDecrease = MathTools.BumpPower(distanceAbs / radiusMax, power);

            return new Tuple<double, double>(Math.Sin((distanceSigned - phaseM) * wavelengthM) * amplitude, radiusDecrease);

        }
    }
}
