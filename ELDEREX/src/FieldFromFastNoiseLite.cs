/*
 * Exposes a noise generator as a Grasshopper field element whose force at a point is the spatial
 * gradient of the noise value there. The gradient comes from central differences: six noise
 * samples per query, offset by a step derived once from the generator's frequency in the
 * constructor.
 */
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Geometry.Delaunay;
using System;
using System.Windows.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Grasshopper.Kernel.Geometry.SpatialSearch;
using Rhino.Geometry.Intersect;

namespace ELDEREX
{
    public sealed class FieldFromFastNoiseLite : GH_FieldElement
    {
        private FastNoiseLite fastNoiseLite;
        private float frequency;
        private float step;

        public FieldFromFastNoiseLite(FastNoiseLite arg_fastNoiseLite)
        {
            fastNoiseLite = arg_fastNoiseLite;
            frequency = fastNoiseLite.GetFrequency();
            // Step shrinks as frequency grows, so the difference offset stays the same fraction of
            // a noise feature; e.g. frequency 0.01 gives step 0.0001 / 0.01 = 0.01.
            step = 0.0001f/frequency;
        }
        public override Guid ElementGuid
        {
            // A fixed Guid for this element type, so every read returns the same value.
            get { return new Guid("B67B9DA7-01A4-4E1F-B515-0CC54F386EA2"); }
        }

        public override BoundingBox BoundingBox
        {
            // A fixed cube from -10 to 10, independent of the noise.
            get { return new BoundingBox(new Point3d(-10, -10, -10), new Point3d(10, 10, 10)); }
        }

        public override IGH_FieldElement Duplicate()
        {
            // Builds a new element from the stored generator, so step is recomputed from the
            // generator's current frequency.
            return new FieldFromFastNoiseLite(fastNoiseLite);
        }

        public override Vector3d Force(Point3d pt)
        {
            float x = (float)pt.X;
            float y = (float)pt.Y;
            float z = (float)pt.Z;
            float xp1 = x + step;
            float yp1 = y + step;
            float zp1 = z + step;
            float xm1 = x - step;
            float ym1 = y - step;
            float zm1 = z - step;

            // Central difference (f(x+h) - f(x-h)) / (2h) along each axis, with the other two
            // coordinates held at the query point.
            float d_x = (fastNoiseLite.GetNoise(xp1, y, z) - fastNoiseLite.GetNoise(xm1, y, z)) / (2 * step);
            float d_y = (fastNoiseLite.GetNoise(x, yp1, z) - fastNoiseLite.GetNoise(x, ym1, z)) / (2 * step);
            float d_z = (fastNoiseLite.GetNoise(x, y, zp1) - fastNoiseLite.GetNoise(x, y, zm1)) / (2 * step);

            // Return the computed gradient as a force field
            return new Vector3d(d_x, d_y, d_z);
        }
    }
}
