/*
 * Defines field elements that map a 3D point to a force vector. One wraps an arbitrary
 * point-to-vector delegate. The others sample fractal simplex noise through
 * OpenSimplexNoise.EvaluateFractalNoiseBlender and turn it into a vector in one of three ways: a
 * forward-difference gradient, the curl of three differently seeded noise channels, or a unit
 * direction whose angle comes from the noise. Each constructor stores its parameters so Duplicate
 * can rebuild an equal element, and precomputes the offset vectors used for the finite
 * differences. Every element reports the same fixed bounding box, a cube from -10 to 10 on each
 * axis.
 */
using System;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Geometry;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Grasshopper.Kernel.Parameters.Hints;
using static Grasshopper.Kernel.GH_StandardTagNames;
using Grasshopper.GUI;
using Rhino.NodeInCode;
using Grasshopper.Kernel.Parameters;
namespace ELDEREX
{
    /// <summary>
    /// Adapts any delegate from point to vector into a field element; Force forwards each point to
    /// it, so the delegate alone decides the field's shape, range and cost.
    /// </summary>
    public sealed class FieldFromAgnosticVectorField : GH_FieldElement
    {
        /// <summary>
        /// Held by reference: Duplicate hands the same delegate to the copy, so any state the
        /// delegate captures is common to both elements.
        /// </summary>
        Func<Point3d, Vector3d> vectorField;
        public FieldFromAgnosticVectorField(Func<Point3d, Vector3d> arg_vectorField) : base()
        {
            vectorField = arg_vectorField;
        }

        /// <summary>
        /// A fixed Guid for this element type, so every read returns the same value.
        /// </summary>
        public override Guid ElementGuid => new Guid("62A9B1DB-EEFD-4D23-B3B7-83CC1CABD7A6");

        /// <summary>
        /// Fixed cube from (-10,-10,-10) to (10,10,10), independent of the delegate; a new box is
        /// built on each read.
        /// </summary>
        public override BoundingBox BoundingBox => new BoundingBox(new Point3d(-10, -10, -10), new Point3d(10, 10, 10));

        public override IGH_FieldElement Duplicate()
        {
            return new FieldFromAgnosticVectorField(vectorField);
        }

        public override Vector3d Force(Point3d pt)
        {
            return vectorField(pt);
        }
    }

    /// <summary>
    /// Returns the gradient of one fractal noise channel, estimated by forward differences of size
    /// step along each world axis, so each Force call costs four noise evaluations.
    /// </summary>
    public sealed class GradientPerlinField : GH_FieldElement
    {
        double scale;
        double time;
        double details;
        double roughness;
        double step;
        int seed;
        /// <summary>
        /// Built once from seed in the constructor; Duplicate passes seed again so the copy
        /// recreates the same noise.
        /// </summary>
        OpenSimplexNoise noise;
        Vector3d vx;
        Vector3d vy;
        Vector3d vz;

        public GradientPerlinField(double arg_scale, double arg_time, double arg_details, double arg_roughness,
            double arg_step, int arg_seed) : base()
        {
            scale = arg_scale;
            time = arg_time;
            details = arg_details;
            roughness = arg_roughness;
            seed = arg_seed;
            noise = new OpenSimplexNoise(seed);
            step = arg_step;
            // Step is clamped to at least 0.001 so the divisions in Force never use zero or a
            // negative step, and Duplicate receives the clamped value. Example: 0 or -1 becomes
            // 0.001.
            if (step < 0.001)
                step = 0.001;
            // Offsets are cached so Force only adds them to the point instead of building vectors
            // on each call.
            vx = new Vector3d(step, 0, 0);
            vy = new Vector3d(0, step, 0);
            vz = new Vector3d(0, 0, step);
        }

        public override Guid ElementGuid => new Guid("D35644A9-C393-4EB0-AFAA-E50DB1363F0F");

        public override BoundingBox BoundingBox => new BoundingBox(new Point3d(-10, -10, -10), new Point3d(10, 10, 10));

        public override IGH_FieldElement Duplicate()
        {
            return new GradientPerlinField(scale, time, details, roughness, step, seed);
        }

        public override Vector3d Force(Point3d pt)
        {
            // f is the base sample; each derivative below is the sample one step along an axis
            // minus f, divided by step.
            double f = noise.EvaluateFractalNoiseBlender(pt, scale, time, details, roughness);
            double fh = (noise.EvaluateFractalNoiseBlender(pt + vy, scale, time, details, roughness) - f) / step;
            double fi = (noise.EvaluateFractalNoiseBlender(pt + vz, scale, time, details, roughness) - f) / step;
            // fj is the x derivative, fh the y and fi the z; the return reorders them into x, y,
            // z.
            double fj = (noise.EvaluateFractalNoiseBlender(pt + vx, scale, time, details, roughness) - f) / step;
            return new Vector3d(fj, fh, fi);
        }
    }

    /// <summary>
    /// Returns the curl of a vector field whose three components come from three noise generators
    /// with different seeds, using forward differences; each Force call costs nine noise
    /// evaluations.
    /// </summary>
    public sealed class CurlPerlinField3D : GH_FieldElement
    {
        double scale;
        double time;
        double details;
        double roughness;
        double step;
        int seed;
        OpenSimplexNoise noiseX;
        OpenSimplexNoise noiseY;
        OpenSimplexNoise noiseZ;

        Vector3d vx;
        Vector3d vy;
        Vector3d vz;

        public CurlPerlinField3D(double arg_scale, double arg_time, double arg_details, double arg_roughness, double arg_step, int arg_seed) : base()
        {
            scale = arg_scale;
            time = arg_time;
            details = arg_details;
            roughness = arg_roughness;
            seed = arg_seed;
            noiseX = new OpenSimplexNoise(seed);
            // The y and z channels derive their seeds from seed, so the three components differ
            // while one seed still fixes all of them. Example: seed 2 gives 2, 35 and 185.
            noiseY = new OpenSimplexNoise(seed * 9 + 17);
            noiseZ = new OpenSimplexNoise(seed * 7 + 171);

            step = arg_step;
            if (step < 0.001)
                step = 0.001;
            vx = new Vector3d(step, 0, 0);
            vy = new Vector3d(0, step, 0);
            vz = new Vector3d(0, 0, step);
        }

        public override Guid ElementGuid => new Guid("2F869D26-9E13-4581-BBA3-8F234F1ECCF5");

        public override BoundingBox BoundingBox => new BoundingBox(new Point3d(-10, -10, -10), new Point3d(10, 10, 10));

        public override IGH_FieldElement Duplicate()
        {
            return new CurlPerlinField3D(scale, time, details, roughness, step, seed);
        }

        public override Vector3d Force(Point3d pt)
        {
            // Base samples of the three channels at pt, each reused by the two differences taken
            // on that channel.
            double qx = noiseX.EvaluateFractalNoiseBlender(pt, scale, time, details, roughness);
            double qy = noiseY.EvaluateFractalNoiseBlender(pt, scale, time, details, roughness);
            double qz = noiseZ.EvaluateFractalNoiseBlender(pt, scale, time, details, roughness);
            double nexty, prevy, nextz, prevz, nextx, prevx;

            // x component of the curl: d(z channel)/dy minus d(y channel)/dz, each difference
            // taken against its own channel's base sample.
            nexty = (noiseZ.EvaluateFractalNoiseBlender(pt + vy, scale, time, details, roughness) - qz) / step;
            prevy = (noiseY.EvaluateFractalNoiseBlender(pt + vz, scale, time, details, roughness) - qy) / step;
            double fh = nexty - prevy;

            // y component: d(x channel)/dz minus d(z channel)/dx.
            nextz = (noiseX.EvaluateFractalNoiseBlender(pt + vz, scale, time, details, roughness) - qx) / step;
            prevz = (noiseZ.EvaluateFractalNoiseBlender(pt + vx, scale, time, details, roughness) - qz) / step;
            double fi = nextz - prevz;

            // z component: d(y channel)/dx minus d(x channel)/dy; the return lists the components
            // in x, y, z order.
            nextx = (noiseY.EvaluateFractalNoiseBlender(pt + vx, scale, time, details, roughness) - qy) / step;
            prevx = (noiseX.EvaluateFractalNoiseBlender(pt + vy, scale, time, details, roughness) - qx) / step;
            double fj = nextx - prevx;

            return new Vector3d(fh, fi, fj);
        }
    }

    /// <summary>
    /// Returns a unit vector in the XY plane whose angle is driven by one noise sample, centred by
    /// subtracting 0.5, scaled by coeff and offset by shift.
    /// </summary>
    public sealed class PerlinFieldOneDirection2D : GH_FieldElement
    {
        double scale;
        double time;
        double details;
        double roughness;
        double coeff;
        double shift;
        OpenSimplexNoise noise;

        public PerlinFieldOneDirection2D(
            double arg_scale, double arg_time, double arg_details, double arg_roughness, double arg_coeff, double arg_shift) : base()
        {
            scale = arg_scale;
            time = arg_time;
            details = arg_details;
            roughness = arg_roughness;
            // Seed is fixed at 111, so instances built with the same parameters yield the same
            // field.
            noise = new OpenSimplexNoise(111);
            coeff = arg_coeff;
            shift = arg_shift;
        }

        public override Guid ElementGuid => new Guid("4DABB962-DE33-49D9-AB89-50C02E170C5F");

        public override BoundingBox BoundingBox => new BoundingBox(new Point3d(-10, -10, -10), new Point3d(10, 10, 10));

        public override IGH_FieldElement Duplicate()
        {
            return new PerlinFieldOneDirection2D(scale, time, details, roughness, coeff, shift);
        }

        public override Vector3d Force(Point3d pt)
        {
            // Example: a sample of 0.75 gives f = 0.25; with coeff 1 and shift 0 the X axis is
            // turned by pi/8 about Z. The result keeps length 1 and Z = 0.
            double f = noise.EvaluateFractalNoiseBlender(pt, scale, time, details, roughness) - 0.5;
            Vector3d v = new Vector3d(1, 0, 0);
            v.Rotate(f * Math.PI / 2 * coeff + shift, Vector3d.ZAxis);
            return v;
        }
    }

    /// <summary>
    /// Two-dimensional noise gradient: x and y derivatives by forward differences, with z set to 0.
    /// pt.Z still feeds every sample, so different heights can give different vectors.
    /// </summary>
    public sealed class PerlinField2D : GH_FieldElement
    {
        double scale;
        double time;
        double details;
        double roughness;
        double step;
        OpenSimplexNoise noise;

        Vector3d vx;
        Vector3d vy;

        public PerlinField2D(double arg_scale, double arg_time, double arg_details, double arg_roughness, double arg_step) : base()
        {
            scale = arg_scale;
            time = arg_time;
            details = arg_details;
            roughness = arg_roughness;
            noise = new OpenSimplexNoise(111);
            step = arg_step;
            if (step < 0.001)
                step = 0.001;
            vx = new Vector3d(step, 0, 0);
            vy = new Vector3d(0, step, 0);
        }

        public override Guid ElementGuid => new Guid("0583CEAB-0E44-41EB-A0BA-E2B4118E70A8");

        public override BoundingBox BoundingBox => new BoundingBox(new Point3d(-10, -10, -10), new Point3d(10, 10, 10));

        public override IGH_FieldElement Duplicate()
        {
            return new PerlinField2D(scale, time, details, roughness, step);
        }

        public override Vector3d Force(Point3d pt)
        {
            // fi is the x derivative and fj the y derivative, each measured against the base
            // sample f.
            double f = noise.EvaluateFractalNoiseBlender(pt, scale, time, details, roughness);
            double fi = (noise.EvaluateFractalNoiseBlender(pt + vx, scale, time, details, roughness) - f) / step;
            double fj = (noise.EvaluateFractalNoiseBlender(pt + vy, scale, time, details, roughness) - f) / step;
            return new Vector3d(fi, fj, 0);
        }
    }

    /// <summary>
    /// Takes the XY gradient, rotates it by rotation, snaps its direction down to a multiple of
    /// rotStep and folds it into the half-plane of non-negative x.
    /// </summary>
    public sealed class PerlinFieldPerp2D : GH_FieldElement
    {
        double scale;
        double time;
        double details;
        double roughness;
        double step;
        double rotation;
        double rotStep;
        OpenSimplexNoise noise;

        Vector3d vx;
        Vector3d vy;

        public PerlinFieldPerp2D(double arg_scale, double arg_time, double arg_details, double arg_roughness, double arg_step, double arg_rotation, double arg_rotStep) : base()
        {
            scale = arg_scale;
            time = arg_time;
            details = arg_details;
            roughness = arg_roughness;
            noise = new OpenSimplexNoise(111);
            step = arg_step;
            rotation = arg_rotation;
            rotStep = arg_rotStep;
            if (step < 0.001)
                step = 0.001;
            vx = new Vector3d(step, 0, 0);
            vy = new Vector3d(0, step, 0);
        }

        public override Guid ElementGuid => new Guid("A8550922-AA40-4B43-90F9-0746AA1665A9");

        public override BoundingBox BoundingBox => new BoundingBox(new Point3d(-10, -10, -10), new Point3d(10, 10, 10));

        public override IGH_FieldElement Duplicate()
        {
            return new PerlinFieldPerp2D(scale, time, details, roughness, step, rotation, rotStep);
        }

        public override Vector3d Force(Point3d pt)
        {
            double f = noise.EvaluateFractalNoiseBlender(pt, scale, time, details, roughness);
            double fi = (noise.EvaluateFractalNoiseBlender(pt + vx, scale, time, details, roughness) - f) / step;
            double fj = (noise.EvaluateFractalNoiseBlender(pt + vy, scale, time, details, roughness) - f) / step;
            Vector3d v = new Vector3d(fi, fj, 0);
            v.Rotate(rotation, Vector3d.ZAxis);
            // Passing Z as the plane normal gives the counterclockwise angle from X to v about Z,
            // from 0 up to 2 pi, rather than the unsigned angle.
            double angle = Vector3d.VectorAngle(Vector3d.XAxis, v, Vector3d.ZAxis);
            // Subtracting the remainder rounds the angle down to a multiple of rotStep. Example:
            // angle 1.3 with rotStep 0.5 leaves 1.0.
            angle -= angle % rotStep;
            // Only the snapped angle is kept; the gradient's length is dropped and a unit X vector
            // is rotated instead.
            v = Vector3d.XAxis;
            v.Rotate(angle, Vector3d.ZAxis);
            // Mirroring across the Y axis folds any direction with negative x onto positive x.
            // Example: angle pi, pointing along -X, becomes +X; 3 pi / 4 becomes pi / 4.
            if (v.X < 0)
                v.X = - v.X;
            return v;
        }
    }

    /// <summary>
    /// Same curl construction as CurlPerlinField3D but with fixed seeds 123, 456 and 789; when
    /// stepped is true the curl is passed through UnitElementInVector with angleStep.
    /// </summary>
    public sealed class PerlinField3DStepped : GH_FieldElement
    {
        double scale;
        double time;
        double details;
        double roughness;
        double step;
        double angleStep;
        bool stepped;
        OpenSimplexNoise noiseX;
        OpenSimplexNoise noiseY;
        OpenSimplexNoise noiseZ;

        Vector3d vx;
        Vector3d vy;
        Vector3d vz;

        /// <summary>
        /// Built once in the constructor and returned by the property, instead of being rebuilt on
        /// each read.
        /// </summary>
        BoundingBox boundingBox;

        public PerlinField3DStepped(double arg_scale, double arg_time, double arg_details, double arg_roughness,
            double arg_step, double arg_angleStep, bool arg_stepped) : base()
        {
            scale = arg_scale;
            time = arg_time;
            details = arg_details;
            roughness = arg_roughness;
            angleStep = arg_angleStep;
            step = arg_step;
            if (step < 0.001)
                step = 0.001;
            stepped = arg_stepped;
            noiseX = new OpenSimplexNoise(123);
            noiseY = new OpenSimplexNoise(456);
            noiseZ = new OpenSimplexNoise(789);
            vx = new Vector3d(step, 0, 0);
            vy = new Vector3d(0, step, 0);
            vz = new Vector3d(0, 0, step);
            boundingBox = new BoundingBox(new Point3d(-10, -10, -10), new Point3d(10, 10, 10));
        }

        public override Guid ElementGuid => new Guid("785C049A-20CE-4988-A1FC-D0C1E6F15074");

        public override BoundingBox BoundingBox => boundingBox;

        public override IGH_FieldElement Duplicate()
        {
            return new PerlinField3DStepped(scale, time, details, roughness, step, angleStep, stepped);
        }

        public override Vector3d Force(Point3d pt)
        {
            // Curl as in CurlPerlinField3D: fh, fi and fj below are its x, y and z components.
            double qx = noiseX.EvaluateFractalNoiseBlender(pt, scale, time, details, roughness);
            double qy = noiseY.EvaluateFractalNoiseBlender(pt, scale, time, details, roughness);
            double qz = noiseZ.EvaluateFractalNoiseBlender(pt, scale, time, details, roughness);
            double nexty, prevy, nextz, prevz, nextx, prevx;
            nexty = (noiseZ.EvaluateFractalNoiseBlender(pt + vy, scale, time, details, roughness) - qz) / step;
            prevy = (noiseY.EvaluateFractalNoiseBlender(pt + vz, scale, time, details, roughness) - qy) / step;
            double fh = nexty - prevy;
            nextz = (noiseX.EvaluateFractalNoiseBlender(pt + vz, scale, time, details, roughness) - qx) / step;
            prevz = (noiseZ.EvaluateFractalNoiseBlender(pt + vx, scale, time, details, roughness) - qz) / step;
            double fi = nextz - prevz;
            nextx = (noiseY.EvaluateFractalNoiseBlender(pt + vx, scale, time, details, roughness) - qy) / step;
            prevx = (noiseX.EvaluateFractalNoiseBlender(pt + vy, scale, time, details, roughness) - qx) / step;
            double fj = nextx - prevx;
            Vector3d v = new Vector3d(fh, fi, fj);
            // When stepped is false the raw curl is returned, with a length that depends on the
            // noise.
            if (stepped)
                return v.UnitElementInVector(angleStep);
            else
                return v;
        }
    }
}
