/*
 * Configures one FastNoiseLite noise generator from fifteen inputs and outputs its point-sampling
 * method as a Func<Point3d, double> scalar field. SolveInstance reads the inputs strictly by
 * index. For most of them, when nothing is wired in, an InputTools helper is first called for that
 * index. Each integer choice is then mapped to a library enum through a switch, and each numeric
 * setting is passed to the matching setter. The output interval, swapped when Invert is on, is set
 * last. The delegate is bound to the configured instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using System.Numerics;
using static System.Math;
using static ELDEREX.GrasshopperTools;
using ELDEREX;

namespace Nautilus.FieldScalar
{
    /// <summary>
    /// Scalar Field From Fast Noise Lite
    /// FastNoise Lite is an extremely portable open source noise generation library with a large selection of noise algorithms. This library focuses on high performance while avoiding platform/language specific features, allowing for easy ports to as many possible languages. This project is an evolution of the original FastNoise library and shares the same goal: An easy to use library that can quickly be integrated into a project and provides performant modern noise generation.See a breakdown of changes from the transition to FastNoise Lite here  If you are looking for a more extensive noise generation library consider using FastNoise2. It provides large performance gains thanks to SIMD and uses a node graph structure to allow complex noise configurations with lots of flexibility.
    ///Features
    ///   2D & 3D sampling
    ///   OpenSimplex2 noise
    ///   OpenSimplex2S noise
    ///   Cellular(Voronoi) noise
    ///   Perlin noise
    ///   Value noise
    ///   Value Cubic noises,
    /// </summary>
    public class Scalar_Field_FastNoiseLIte : GH_Component
    {
        /// <summary>
        /// Both fields are set at the start of each solve and passed by reference to every
        /// InputTools helper.
        /// </summary>
        private GH_Document GrasshopperDocument;
        private IGH_Component Component;

        public Scalar_Field_FastNoiseLIte()
          : base("Fast Noise Lite", "FastNoiseLiteSF",
              "Scalar Field From Fast Noise Lite from https://code.example/noise/FastNoiseLite FastNoise Lite is an extremely portable open source noise generation library with a large selection of noise algorithms. This library focuses on high performance while avoiding platform/language specific features, allowing for easy ports to as many possible languages. This project is an evolution of the original FastNoise library and shares the same goal: An easy to use library that can quickly be integrated into a project and provides performant modern noise generation.See a breakdown of changes from the transition to FastNoise Lite here  If you are looking for a more extensive noise generation library consider using FastNoise2. It provides large performance gains thanks to SIMD and uses a node graph structure to allow complex noise configurations with lots of flexibility. Features 2D & 3D sampling OpenSimplex2 noise OpenSimplex2S noise Cellular (Voronoi) noise Perlin noise Value noise Value Cubic noises, // MIT License  Copyright(c) 2023 Sam Placeholder (sam.placeholder@mail.example)2023 Contributors",
              "Nautilus", "Field Scalar")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.primary;

        /// <summary>
        /// SolveInstance reads these inputs by index 0 to 14, so their order here and the indices
        /// there must stay in step. Every input has a default, so the component solves with nothing
        /// wired in.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Noise Type", "N", "Cellular=0, OpenSimplex2=1, OpenSimplex2S=2, Perlin=3, Value=4,ValueCubic=5", GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter("Rotation 3d", "R", "None            = 0ImproveXYPlanes = 1;ImproveXZPlanes = 2", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Frequency", "F", "The cell size (real unit) is 1 / Frequency", GH_ParamAccess.item, 0.1);
            // Indices 4 and 5 reach the domain warp fractal types only when wired in directly,
            // because the choice list built in SolveInstance offers only 0 to 3.
            pManager.AddIntegerParameter("Fractal Type", "R", "FractalType.None = 0, , FractalType.FBm = 1, FractalType.PingPong = 2, FractalType.Ridged = 2, FractalType.DomainWarpIndependent (NOT EFFECT NOW) =4, FractalType.DomainWarpProgressive (NOT EFFECT NOW) = 5", GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter("Octaves", "O", "Number of octaves (1,12)", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Lacunarity", "L", "Lacunarity", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("Gain", "G", "Gain [0, 1]", GH_ParamAccess.item, 0.5);
            pManager.AddNumberParameter("FractalWeightedStrength", "W", "FractalWeightedStrength [0, 1]", GH_ParamAccess.item, 0.5);
            pManager.AddNumberParameter("PingPong Strength", "P", "Gain [0, 10[", GH_ParamAccess.item, 1.0);
            pManager.AddIntegerParameter("Distance Type", "D", "Euclidean   = 0, EuclideanSq = 1,Hybrid = 2,Manhattan = 3", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("CellularReturnType", "C", "CellValue    = 0, Distance = 1, Distance2 = 2, Distance2Add = 3, Distance2Div = 4,Distance2Mul = 5, Distance2Su = 6", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("cellularJitter", "J", "Jitter for [0, 1]", GH_ParamAccess.item, 0.5);
            pManager.AddBooleanParameter("Invert", "I", "Invert", GH_ParamAccess.item, false);
            pManager.AddIntegerParameter("Seed", "S", "Random seed", GH_ParamAccess.item, 1);
            pManager.AddIntervalParameter("Target", "T", "Target Domain, by default [0, 1]", GH_ParamAccess.item, new Interval(0,1));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("ScalarField", "SF", "Scalar Field as Delegate Func<Point3d,double> scalarField", GH_ParamAccess.item);
        }

        /// <summary>
        /// Each block sets i, calls a helper (List, Scroller, Slider or ToggleButton) when input i
        /// has no source, and then reads input i. Seed and Target get no helper. All settings are
        /// applied to a fresh noise instance before its sampling method is output.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Component = this;
            GrasshopperDocument = OnPingDocument();
            int noiseType = 0;
            // i is reused as the input index for every block below. The SourceCount test and the
            // GetData call in a block must use the same value.
            int i = 0;
            if (Component.Params.Input[i].SourceCount == 0)
            {
                // The names are in the same order as the noiseType switch further down, from 0 =
                // Cellular to 5 = ValueCubic.
                InputTools.List(ref Component, ref GrasshopperDocument, i, 11f, new List<string>()
                    {
               "Cellular",
               "OpenSimplex2",
               "OpenSimplex2S",
               "Perlin",
               "Value",
               "ValueCubic"
                    });
            }
            DA.GetData(i, ref noiseType);


            int rotation3d = 0;
            i = 1;
            if (Component.Params.Input[i].SourceCount == 0)
            {
                // These three names match the rotation switch near the end: 0 None, 1
                // ImproveXYPlanes, 2 ImproveXZPlanes.
                InputTools.List(ref Component, ref GrasshopperDocument, i, 11f, new List<string>()
                     {
               "None",
               "ImproveXYPlanes",
               "ImproveXZPlanes"
                     });
            }
            DA.GetData(i, ref rotation3d);

            // By the input's description, the cell size is 1 / frequency, so the default of 0.1
            // gives cells 10 units across.
            double frequency = 0.1;
            i = 2;
            if (Component.Params.Input[i].SourceCount == 0)
            {
                InputTools.Scroller(
                ref Component,
                ref GrasshopperDocument,
                i,
                11f,
                6,
                6,
                0.1);
            }
            DA.GetData(i, ref frequency);


            int fractalType = 0;
            i = 3;
            if (Component.Params.Input[i].SourceCount == 0)
            {
                // The list offers indices 0 to 3, matching the first four cases of the fractalType
                // switch.
                InputTools.List(ref Component, ref GrasshopperDocument, i, 11f, new List<string>()
                     {
              "FractalType.None",
              "FractalType.FBm",
              "FractalType.PingPong",
              "FractalType.Ridged"
                     });
            }
            DA.GetData(i, ref fractalType);

            int fractalOctaves = 1;
            i = 4;
            if (Component.Params.Input[i].SourceCount == 0)
            {
                // The 1 and 12 passed here match the octave range in the input description.
                InputTools.Slider(
                    ref Component,
                    ref GrasshopperDocument,
                    i,
                    11f,
                    1,
                    12,
                    0, 1);
                ;
            }
            // Octaves are passed to SetFractalOctaves as read, without clamping in this method.
            DA.GetData(i, ref fractalOctaves);

            double fractalLacunarity = 1;
            i = 5;
            if (Component.Params.Input[i].SourceCount == 0)
            {
                InputTools.Slider(
                    ref Component,
                    ref GrasshopperDocument,
                    i,
                    11f,
                    0,
                    10,
                    2, 1);
                ;
            }
            DA.GetData(i, ref fractalLacunarity);

            double fractalGain = 0.5;
            i = 6;
            if (Component.Params.Input[i].SourceCount == 0)
            {
                InputTools.Slider(
                    ref Component,
                    ref GrasshopperDocument,
                     i,
                     11f,
                     0,
                     1,
                     2, 0.5);
                ;
            }
            DA.GetData(i, ref fractalGain);

            double fractalWeightedStrength = 0.5;
            i = 7;
            if (Component.Params.Input[i].SourceCount == 0)
            {
                InputTools.Slider(
                    ref Component,
                    ref GrasshopperDocument,
                    i,
                    11f,
                    0,
                    1
                  , 2, 0.5);
                ;
            }
            DA.GetData(i, ref fractalWeightedStrength);


            double fractalPingPongStrength = 0.5;
            i = 8;
            if (Component.Params.Input[i].SourceCount == 0)
            {
                InputTools.Slider(
                   ref Component,
                   ref GrasshopperDocument,
                   i,
                   11f,
                   0,
                   10,
                   2, 1);
                ;
            }
            DA.GetData(i, ref fractalPingPongStrength);


            int cellularDistanceFunction = 0;
            i = 9;
            if (Component.Params.Input[i].SourceCount == 0)
            {
                // The list order matches the cellularDistanceFunction switch: 0 Euclidean, 1
                // EuclideanSq, 2 Hybrid, 3 Manhattan.
                InputTools.List(ref Component, ref GrasshopperDocument, i, 11f, new List<string>()
                    {
               " Euclidean",
               "EuclideanSq",
               "Hybrid",
               "Manhattan"
                    });
            }
            DA.GetData(i, ref cellularDistanceFunction);


            int cellularReturnType = 0;
            i = 10;
            if (Component.Params.Input[i].SourceCount == 0)
            {
                // Seven names cover indices 0 to 6 of the cellularReturnType switch. Index 6 maps
                // to Distance2Sub.
                InputTools.List(ref Component, ref GrasshopperDocument, i, 11f, new List<string>()
                     {
              " CellValue",
              "Distance",
              "Distance2",
              "Distance2Add",
              "Distance2Div",
              "Distance2Mul",
              "Distance2Su"
                     });
            }
            DA.GetData(i, ref cellularReturnType);

            double cellularJitter = 0.5;
            i = 11;
            if (Component.Params.Input[i].SourceCount == 0)
            {
                InputTools.Slider(
                    ref Component,
                    ref GrasshopperDocument,
                    i,
                    11f,
                    0,
                    1,
                    2, 0.5);
                ;
            }
            DA.GetData(i, ref cellularJitter);

            bool invert = false;
            i = 12;
            if (Component.Params.Input[i].SourceCount == 0)
            {
                InputTools.ToggleButton(
                    ref Component,
                    ref GrasshopperDocument,
                    i,
                    11f,
                    false);
                ;
            }
            DA.GetData(i, ref invert);

            // Seed has no helper. It is read as wired or defaulted and passed to SetSeed.
            int seed = 1;
            DA.GetData(13, ref seed);

            Interval target = new Interval(0,1);
            // If input 14 yields nothing, the [0, 1] default is set again explicitly.
            if (!DA.GetData(14, ref target)) target = new Interval(0, 1);


            // A new instance is created per solve. The returned delegate references it, so
            // delegates from earlier solves keep their own settings.
            FastNoiseLite noise = new FastNoiseLite();
            noise.SetSeed(seed);
            // None of these switches has a default branch. An integer outside a switch's cases
            // matches nothing and leaves that setting unchanged, for example noiseType 9 here or a
            // rotation of 3 further down.
            switch (noiseType)
            {
                case 0:
                    noise.SetNoiseType(FastNoiseLite.NoiseType.Cellular);
                    break;
                case 1:
                    noise.SetNoiseType(FastNoiseLite.NoiseType.OpenSimplex2);
                    break;
                case 2:
                    noise.SetNoiseType(FastNoiseLite.NoiseType.OpenSimplex2S);
                    break;
                case 3:
                    noise.SetNoiseType(FastNoiseLite.NoiseType.Perlin);
                    break;
                case 4:
                    noise.SetNoiseType(FastNoiseLite.NoiseType.Value);
                    break;
                case 5:
                    noise.SetNoiseType(FastNoiseLite.NoiseType.ValueCubic);
                    break;
            }
            // The setters take float, so each double setting is cast. A frequency of 0.1 becomes
            // the nearest float value.
            noise.SetFrequency((float)frequency);
            noise.SetFractalLacunarity((float)fractalLacunarity);
            noise.SetFractalGain((float)fractalGain);
            noise.SetFractalOctaves(fractalOctaves);
            noise.SetFractalPingPongStrength((float)fractalPingPongStrength);
            // Cases 4 and 5 are listed here even though the choice list stops at 3. They only
            // apply when a number is wired in.
            switch (fractalType)
            {
                case 0:
                    noise.SetFractalType(FastNoiseLite.FractalType.None);
                    break;
                case 1:
                    noise.SetFractalType(FastNoiseLite.FractalType.FBm);
                    break;
                case 2:
                    noise.SetFractalType(FastNoiseLite.FractalType.PingPong);
                    break;
                case 3:
                    noise.SetFractalType(FastNoiseLite.FractalType.Ridged);
                    break;
                case 4:
                    noise.SetFractalType(FastNoiseLite.FractalType.DomainWarpIndependent);
                    break;
                case 5:
                    noise.SetFractalType(FastNoiseLite.FractalType.DomainWarpProgressive);
                    break;
            }
            // The integer comes from input 9 and follows the order of its choice list.
            switch (cellularDistanceFunction)
            {
                case 0:
                    noise.SetCellularDistanceFunction(FastNoiseLite.CellularDistanceFunction.Euclidean);
                    break;
                case 1:
                    noise.SetCellularDistanceFunction(FastNoiseLite.CellularDistanceFunction.EuclideanSq);
                    break;
                case 2:
                    noise.SetCellularDistanceFunction(FastNoiseLite.CellularDistanceFunction.Hybrid);
                    break;
                case 3:
                    noise.SetCellularDistanceFunction(FastNoiseLite.CellularDistanceFunction.Manhattan);
                    break;
            }
            // The integer comes from input 10. Index 6 uses CellularReturnType.Distance2Sub.
            switch (cellularReturnType)
            {
                case 0:
                    noise.SetCellularReturnType(FastNoiseLite.CellularReturnType.CellValue);
                    break;
                case 1:
                    noise.SetCellularReturnType(FastNoiseLite.CellularReturnType.Distance);
                    break;
                case 2:
                    noise.SetCellularReturnType(FastNoiseLite.CellularReturnType.Distance2);
                    break;
                case 3:
                    noise.SetCellularReturnType(FastNoiseLite.CellularReturnType.Distance2Add);
                    break;
                case 4:
                    noise.SetCellularReturnType(FastNoiseLite.CellularReturnType.Distance2Div);
                    break;
                case 5:
                    noise.SetCellularReturnType(FastNoiseLite.CellularReturnType.Distance2Mul);
                    break;
                case 6:
                    noise.SetCellularReturnType(FastNoiseLite.CellularReturnType.Distance2Sub);
                    break;
            }
            // Jitter comes from input 11, whose slider is built with 0 and 1, the range named in
            // its description.
            noise.SetCellularJitter((float)cellularJitter);
            int domainWarpType = 0;
            // The domain warp type is chosen from the local set on the line above, not from an
            // input.
            switch (domainWarpType)
            {
                case 0:
                    noise.SetDomainWarpType(FastNoiseLite.DomainWarpType.BasicGrid);
                    break;
                case 1:
                    noise.SetDomainWarpType(FastNoiseLite.DomainWarpType.OpenSimplex2);
                    break;
                case 2:
                    noise.SetDomainWarpType(FastNoiseLite.DomainWarpType.OpenSimplex2Reduced);
                    break;
            }
            double domainWarpAmp = 1;
            // The domain warp amplitude is a fixed local of 1, cast to float like the other
            // settings.
            noise.SetDomainWarpAmp((float)domainWarpAmp);
            int rotationType3d = rotation3d;
            // The rotation value comes from input 1 and is copied to rotationType3d before the
            // switch.
            switch (rotationType3d)
            {
                case 0:
                    noise.SetRotationType3D(FastNoiseLite.RotationType3D.None);
                    break;
                case 1:
                    noise.SetRotationType3D(FastNoiseLite.RotationType3D.ImproveXYPlanes);
                    break;
                case 2:
                    noise.SetRotationType3D(FastNoiseLite.RotationType3D.ImproveXZPlanes);
                    break;
            }
            // The weighted strength from input 7 is applied last among the fractal settings.
            noise.SetFractalWeightedStrength((float)fractalWeightedStrength);
            // Output values are remapped into the target interval, [0, 1] by default; Invert
            // maps them onto it from its end.
            if (invert) target = new Interval(target.T1, target.T0);
            noise.SetIntervalOut(target);
            // The method group is bound to this noise instance, so each call to the delegate
            // samples the instance configured above.
            Func<Point3d, double> scalarField = noise.GetNoisePoint3d;

            DA.SetData(0, scalarField);

        }


        protected override System.Drawing.Bitmap Icon => Properties.Resources.FastNoiseLiteComponent;       
        public override Guid ComponentGuid => new Guid("B7EA2A43-6CC2-4088-AE19-EBD64EA6A4F0");
    }
}
