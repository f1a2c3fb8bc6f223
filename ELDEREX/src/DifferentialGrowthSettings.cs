/*
 * Holds one set of tuning values as public, mutable fields: radii, a time step, a per-axis scale,
 * a random seed, a noise scale, a target point and weighting factors. The constructor fills in
 * defaults, and callers read or overwrite the fields directly; nothing in this class checks them.
 */
using Rhino.Geometry;

namespace ELDEREX
{
    public class DifferentialGrowthSettings
    {
        public double split_radius;
        public double repulsion_radius;
        public double dt;
        public Vector3d scale;
        public int seed;
        public double noise_scale;
        public Point3d growth_dir_obj;
        public double fac_attr;
        public double fac_rep;
        public double fac_noise;
        public double fac_growth_dir;
        public double inhibit_base;
        public double inhibit_shell;
        /// <summary>
        /// Defaults: split_radius, fac_attr, fac_growth_dir and inhibit_shell start at zero,
        /// repulsion and noise weights at one, scale at (1,1,1), and the target point sits 100
        /// units up the Z axis.
        /// </summary>
        public DifferentialGrowthSettings()
        {
            split_radius = 0.0;
            repulsion_radius = 1.0;
            dt = 0.1;
            scale = new Vector3d(1.0, 1.0, 1.0);
            seed = 1;
            noise_scale = 2.0;
            growth_dir_obj = new Point3d(0.0, 0.0, 100.0);
            fac_attr = 0.0;
            fac_rep = 1.0;
            fac_noise = 1.0;
            fac_growth_dir = 0.0;
            inhibit_base = 1.0;
            inhibit_shell = 0.0;
        }
    }
}
