/*
 * Builds a 3D fractal noise field from scale, time, octave count, roughness, seed and target
 * interval, and outputs it as a Func<Point3d, double>. Every evaluation calls
 * EvaluateFractalNoiseBlender on an OpenSimplexNoise built from that solve's seed. When the Scale
 * input has no source, InputTools.Scroller is called for it before the inputs are read. The
 * settings are stored in fields, but the output delegate captures local copies, so a later solve
 * does not change a delegate already passed on.
 */
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;

using Grasshopper.Kernel;
using System;
using Rhino.Geometry;
using Grasshopper.Kernel.Types.Transforms;

using Rhino;
using ELDEREX;
using Rhino.DocObjects.Custom;





namespace Nautilus.FieldScalar
{
    public class Scalar_Field_NOiseBlender : GH_Component
    {
        GH_Document GrasshopperDocument;
        IGH_Component Component;

        /// <summary>
        /// These hold the settings of the latest solve; each output delegate keeps its own copies.
        /// </summary>
        OpenSimplexNoise op;
        double scale;
        double time;
        double details;
        double roughness;
        Interval interval;

        public Scalar_Field_NOiseBlender() : base("Noise Blender 3D, Scalar Field", "NoiseBlenderSF", "Scalar Field representing Noise in 3D like the one in blender", "Nautilus", "Field Scalar") { }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Scale", "S", "Scale coefficient, it is like a frequency, 1 is like Sinus(x), 0.1 is like Sinus(x*0.1) ", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Time", "T", "Time", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Details", "D", "Number of octave (scale multiplied by 2 each time)", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Roughness", "R", "Roughness factor between 0 and 1.0", GH_ParamAccess.item, 0.5);
            pManager.AddIntegerParameter("Seed", "Seed", "Seed", GH_ParamAccess.item, 1);
            pManager.AddIntervalParameter("Target", "T", "Target Domain, by default [0, 1]", GH_ParamAccess.item, new Interval(0,1));
        }


        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("ScalarField", "SF", "Scalar Field as Delegate Func<Point3d,double> scalarField", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Reset to 1 before the Scroller call, which receives this value.
            scale = 1;
            Component = this;
            GrasshopperDocument = OnPingDocument();
            // 0 is the index of the Scale input, the same input whose sources are checked below.
            int toggleListCount = 0;

            if (Component.Params.Input[0].SourceCount == 0)
            {
                InputTools.Scroller(ref Component, ref GrasshopperDocument, toggleListCount, 11, 6, 6, scale);
            }

            // If no value is read, scale keeps the 1 set above; each following read keeps its own
            // default the same way.
            DA.GetData(0, ref scale);
            

            time = 0;
            DA.GetData(1, ref time);

            details = 1;
            DA.GetData(2, ref details);

            roughness = 0.5;
            DA.GetData(3, ref roughness);

            int seed = 1;
            DA.GetData(4, ref seed);

            interval = new Interval(0, 1);
            // A failed read falls back to the [0, 1] target domain.
            if (!DA.GetData(5, ref interval))
            {
                interval = new Interval(0, 1);
            }
           

            op = new OpenSimplexNoise(seed);
            OpenSimplexNoise noise = op;
            // The lambda captures these copies rather than the fields, which the next solve
            // overwrites.
            double s = scale, t = time, d = details, r = roughness;
            Interval iv = interval;
            Func<Point3d, double> scalarField = pt => noise.EvaluateFractalNoiseBlender(pt, s, t, d, r, iv);

            DA.SetData(0, scalarField);
        }

        

        /// <summary>
        /// Reads the fields directly, so it uses the settings of the most recent solve.
        /// </summary>
        private double scalarFieldEvaluator(Point3d pt)
        {

            return op.EvaluateFractalNoiseBlender(pt, scale, time, details, roughness, interval);
        }


        protected override System.Drawing.Bitmap Icon => Properties.Resources.NoiseBlenderComponent;
        public override Guid ComponentGuid => new Guid("D4C778D5-B28A-42BE-A4FB-226EE392ABAE");
    }
}
