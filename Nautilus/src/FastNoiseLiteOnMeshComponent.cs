/*
 * Samples a FastNoiseLite noise at every vertex of a Grasshopper mesh and returns three outputs: a
 * colored mesh, the raw per-vertex values and a point-to-value delegate. SolveInstance reads
 * sixteen inputs by fixed index. For many of them it first calls an InputTools helper when nothing
 * is connected. It then copies the chosen indices and numbers onto one FastNoiseLite instance
 * through its setters. The vertices are sampled in parallel into one array that feeds both the
 * colored mesh and the number list, while the delegate samples the same noise object directly.
 */
using ELDEREX;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Gradient;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Nautilus.Properties;
using Rhino.Geometry;

namespace Nautilus
{
    /// <summary>
    /// Grasshopper component whose fields exist so that the document and the component itself can
    /// be handed by ref to the InputTools helpers during SolveInstance.
    /// </summary>
    public class FastNoiseLiteOnMeshComponent : GH_Component
    {
        /// <summary>
        /// Refreshed from OnPingDocument at the start of every solve, before any InputTools call
        /// receives it by ref.
        /// </summary>
        private GH_Document GrasshopperDocument;
        /// <summary>
        /// Holds this as an IGH_Component because a ref argument must be a variable, and `this`
        /// cannot be passed by ref inside a class.
        /// </summary>
        private IGH_Component Component;
        /// <summary>
        /// Index returned when the gradient input is registered (14 with the current order), so the
        /// gradient lookups below use it instead of a literal.
        /// </summary>
        private int inputGradient;

        public FastNoiseLiteOnMeshComponent()
            : base("Fast Noise Lite on Mesh",
                "MeshFastNoiseLite",
                "Fast Noise Lite from https://code.example/noise/FastNoiseLite FastNoise Lite is an extremely portable open source noise generation library with a large selection of noise algorithms. This library focuses on high performance while avoiding platform/language specific features, allowing for easy ports to as many possible languages. This project is an evolution of the original FastNoise library and shares the same goal: An easy to use library that can quickly be integrated into a project and provides performant modern noise generation.See a breakdown of changes from the transition to FastNoise Lite here  If you are looking for a more extensive noise generation library consider using FastNoise2. It provides large performance gains thanks to SIMD and uses a node graph structure to allow complex noise configurations with lots of flexibility. Features 2D & 3D sampling OpenSimplex2 noise OpenSimplex2S noise Cellular (Voronoi) noise Perlin noise Value noise Value Cubic noises, // MIT License  Copyright(c) 2023 Sam Example (sam.example@example.com)2023 Contributors",
                "Nautilus",
                "MeshCalc")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        /// <summary>
        /// The registration order fixes the integer indices used in SolveInstance: 0 mesh, 1 noise
        /// type, 2 rotation, 3 frequency, 4 fractal type, 5 octaves, 6 lacunarity, 7 gain, 8
        /// weighted strength, 9 ping-pong strength, 10 distance, 11 cellular return, 12 jitter, 13
        /// invert, 14 gradient, 15 seed; inserting or moving an input shifts every hard-coded index
        /// below.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "mP", "Mesh used just for its Points", GH_ParamAccess.item);
            // The default 1 reaches switch case 1 in SolveInstance and selects OpenSimplex2.
            pManager.AddIntegerParameter("Noise Type", "N",
                "Cellular=0, OpenSimplex2=1, OpenSimplex2S=2, Perlin=3, Value=4,ValueCubic=5", GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter("Rotation 3d", "R",
                "None            = 0ImproveXYPlanes = 1;ImproveXZPlanes = 2", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Frequency", "F", "The cell size (real unit) is 1 / Frequency", GH_ParamAccess.item,
                0.1);
            // In the switch in SolveInstance, 2 selects PingPong, 3 selects Ridged, and 4 and 5
            // select the two domain-warp types.
            pManager.AddIntegerParameter("Fractal Type", "R",
                "FractalType.None = 0, , FractalType.FBm = 1, FractalType.PingPong = 2, FractalType.Ridged = 2, FractalType.DomainWarpIndependent (NOT EFFECT NOW) " +
                "=4, FractalType.DomainWarpProgressive (NOT EFFECT NOW) = 5", GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter("Octaves", "O", "Number of octaves (1,12)", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Lacunarity", "L", "Lacunarity", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Gain", "G", "Gain [0, 1]", GH_ParamAccess.item, 0.5);
            pManager.AddNumberParameter("FractalWeightedStrength", "W", "FractalWeightedStrength [0, 1]",
                GH_ParamAccess.item, 0.5);
            pManager.AddNumberParameter("PingPong Strength", "P", "Gain [0, 10[",
                GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter("Distance Type", "D",
                "Euclidean   = 0, EuclideanSq = 1,Hybrid = 2,Manhattan = 3",
                GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("CellularReturnType", "C",
                "CellValue    = 0, Distance = 1, Distance2 = 2, Distance2Add = 3, Distance2Div = 4,Distance2Mul = 5, Distance2Su = 6",
                GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("cellularJitter", "J", "Jitter for [0, 1]",
                GH_ParamAccess.item, 0.5);
            pManager.AddBooleanParameter("Invert", "I", "Invert",
                GH_ParamAccess.item, false);
            // Made optional so the component still solves with nothing connected here;
            // SolveInstance then keeps the greyscale gradient.
            inputGradient = pManager.AddGenericParameter("Gradient", "Gr",
                "Connect a Gradient to control the output coloring", GH_ParamAccess.item);
            pManager[inputGradient].Optional = true;

            // Registered last, so it sits at index 15, which SolveInstance reads with a literal.
            pManager.AddIntegerParameter("Seed", "S", "Random seed", GH_ParamAccess.item, 1);
            
        }

        /// <summary>
        /// Output order 0 mesh, 1 number list, 2 delegate must match the SetData indices at the end
        /// of SolveInstance.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "mPC",
                "Mesh with initial Points and Colors on each vertex (depending of the input Gradiant)",
                GH_ParamAccess.item);
            pManager.AddNumberParameter("Output Noise", "Wv", "Weight for each mesh Vertex, [-1, 1] or [0, 1]",
                GH_ParamAccess.list);
            pManager.AddGenericParameter("ScalarField", "SF",
                "Scalar Field as Delegate Func<Point3d,double> scalarField", GH_ParamAccess.item);
        }

        /// <summary>
        /// Runs in stages: read every input (adding helper controls where unconnected), configure
        /// the noise through its setters, sample all vertices, then publish three outputs. Each
        /// configuration switch maps an input integer to an enum member by position.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Both fields are set before the first InputTools call, because every helper call
            // takes them by ref.
            Component = this;
            GrasshopperDocument = OnPingDocument();

            // Input 0: Mesh
            Mesh mesh = null;
            // Without a mesh the solve stops here and no output is set.
            if (!DA.GetData(0, ref mesh)) return;

            // Inputs
            // Noise Type
            int index_NoiseType = 0;
            int i_NoiseType = 1;
            // The helper runs only while nothing feeds the input. The label order matches the
            // switch cases below, so "Cellular" is 0 and "ValueCubic" is 5.
            if (Component.Params.Input[i_NoiseType].SourceCount == 0)
            {
                var list = new List<string> {"Cellular", "OpenSimplex2", "OpenSimplex2S", "Perlin", "Value", "ValueCubic"};

                InputTools.List(ref Component, ref GrasshopperDocument, i_NoiseType, 11, list);
            }

            // Read after the helper call, so the value comes from whatever now feeds the input, or
            // from the registered default 1.
            DA.GetData(i_NoiseType, ref index_NoiseType);

            // Rotation
            int index_Rotation = 0;
            int i_Rotation = 2;
            if (Component.Params.Input[i_Rotation].SourceCount == 0)
            {
                var list = new List<string> {"None", "ImproveXYPlanes", "ImproveXZPlanes"};
                InputTools.List(ref Component, ref GrasshopperDocument, i_Rotation, 11, list);
            }

            DA.GetData(i_Rotation, ref index_Rotation);

            // Frequency
            double frequency = 0.1;
            int i_Frequency = 3;
            if (Component.Params.Input[i_Frequency].SourceCount == 0)
            {
                // The number passed here equals the registered default 0.1.
                InputTools.Scroller(ref Component, ref GrasshopperDocument, i_Frequency, 11,
                    w: 6, h: 6, number: 0.1);
            }

            // FastNoiseLite scales coordinates by the frequency. With 0.1, a vertex at x = 25 is
            // sampled at 2.5, so one noise cell spans about 10 model units.
            DA.GetData(i_Frequency, ref frequency);

            // Fractal Type
            int index_FractalType = 0;
            int i_FractalType = 4;
            if (Component.Params.Input[i_FractalType].SourceCount == 0)
            {
                // Only four labels, covering indices 0 to 3. Indices 4 and 5 in the switch below
                // can be reached only from a connected integer.
                var list = new List<string> {"FractalType.None", "FractalType.FBm", "FractalType.PingPong", "FractalType.Ridged"};
                InputTools.List(ref Component, ref GrasshopperDocument, i_FractalType, 11, list);
                
            }

            DA.GetData(i_FractalType, ref index_FractalType);

            // octaveCount
            int octaveCount = 1;
            int i_octaveCount = 5;
            if (Component.Params.Input[i_octaveCount].SourceCount == 0)
            {
                // Octave count is kept an integer from 1 to 12 by zero decimals; with
                // FractalType.None the octave setting has no effect on the value.
                InputTools.Slider(ref Component, ref GrasshopperDocument, i_octaveCount, 11,
                    low: 1, high: 12, _decimalCountSlider: 0,
                    value: 1);
            }

            DA.GetData(i_octaveCount, ref octaveCount);

            // lacunarity   
            double lacunarity = 1;
            int i_lacunarity = 6;
            if (Component.Params.Input[i_lacunarity].SourceCount == 0)
                InputTools.Slider(ref Component, ref GrasshopperDocument, i_lacunarity, 11,
                    low: 0, high: 10, _decimalCountSlider: 2,
                    value: 1);
            DA.GetData(i_lacunarity, ref lacunarity);

            // gain   
            double gain = 0.5;
            int i_gain = 7;
            if (Component.Params.Input[i_gain].SourceCount == 0)
                InputTools.Slider(ref Component, ref GrasshopperDocument, i_gain, 11,
                    low: 0, high: 1, _decimalCountSlider: 2,
                    value: 0.5);
            DA.GetData(i_gain, ref gain);

            // fractalWeightedStrength  
            double fractalWeightedStrength = 0.5;
            int i_fractalWeightedStrength = 8;
            if (Component.Params.Input[i_fractalWeightedStrength].SourceCount == 0)
                InputTools.Slider(ref Component, ref GrasshopperDocument, i_fractalWeightedStrength, 11,
                    low: 0, high: 1, _decimalCountSlider: 2,
                    value: 0.5);
            DA.GetData(i_fractalWeightedStrength, ref fractalWeightedStrength);

            // fractalPingPongStrength 
            double fractalPingPongStrength = 0.5;
            int i_fractalPingPongStrength = 9;
            if (Component.Params.Input[i_fractalPingPongStrength].SourceCount == 0)
                InputTools.Slider(ref Component, ref GrasshopperDocument, i_fractalPingPongStrength, 11,
                    low: 0, high: 10, _decimalCountSlider: 2,
                    value: 1);
            DA.GetData(i_fractalPingPongStrength, ref fractalPingPongStrength);

            // Cellular Distance function
            int index_CD = 0;
            int i_CD = 10;
            if (Component.Params.Input[i_CD].SourceCount == 0)
            {
                // Label order matches cases 0 to 3 of the distance switch below.
                var list = new List<string> {" Euclidean", "EuclideanSq", "Hybrid", "Manhattan"};
                InputTools.List(ref Component, ref GrasshopperDocument, i_CD, 11, list);
            }

            DA.GetData(i_CD, ref index_CD);

            // Cellular Return type
            int index_CellReturn = 0;
            int i_CellReturn = 11;
            if (Component.Params.Input[i_CellReturn].SourceCount == 0)
            {
                // Seven labels for cases 0 to 6; the last one, index 6, selects
                // CellularReturnType.Distance2Sub in the switch below.
                var list = new List<string>
                {
                    " CellValue", "Distance", "Distance2", "Distance2Add", "Distance2Div", "Distance2Mul",
                    "Distance2Su"
                };
                InputTools.List(ref Component, ref GrasshopperDocument, i_CellReturn, 11, list);
            }

            DA.GetData(i_CellReturn, ref index_CellReturn);

            // cellularJitter  
            double cellularJitter = 0.5;
            int i_cellularJitter = 12;
            if (Component.Params.Input[i_cellularJitter].SourceCount == 0)
                InputTools.Slider(ref Component, ref GrasshopperDocument, i_cellularJitter, 11,
                    low: 0, high: 1, _decimalCountSlider: 2,
                    value: 0.5);
            DA.GetData(i_cellularJitter, ref cellularJitter);

            // Invert
            bool invert = false;
            int i_invert = 13;
            if (Component.Params.Input[i_invert].SourceCount == 0)
            {
                // Toggle starts at false, matching the registered default, so noise is not negated
                // until the user switches it.
                InputTools.ToggleButton(ref Component, ref GrasshopperDocument, i_invert, 11, false);
            }

            DA.GetData(i_invert, ref invert);

            // Gradient attached
            GH_Gradient colorGradient = GH_Gradient.GreyScale();
            if (Params.Input[inputGradient].Sources.Count > 0)
            {
                // Follows the first source to its top-level document object. That way a gradient
                // control wired straight in is found by its InstanceGuid, and its live gradient is
                // used.
                var connectedGH = Params.Input[inputGradient].Sources[0].Attributes.GetTopLevel.DocObject.InstanceGuid;
                IGH_DocumentObject chosenGH = GrasshopperDocument.FindObject(connectedGH, true);
                GH_GradientControl chosenGHGradient;
                bool gradientFound = false;
                if (chosenGH != null)
                {
                    chosenGHGradient = chosenGH as GH_GradientControl;
                    if (chosenGHGradient != null)
                    {
                        if (chosenGHGradient.Gradient != null)
                        {
                            colorGradient = chosenGHGradient.Gradient;
                            gradientFound = true;
                        }
                    }
                }

                // Second attempt when the source is not a gradient control with a gradient. The
                // incoming data is cast to GH_Gradient, and EarthlyBrown is used if the cast
                // fails. If no data can be read, the solve ends without setting outputs.
                if (!gradientFound)
                {
                    GH_ObjectWrapper param = null;

                    if (!DA.GetData(inputGradient, ref param)) return;
                    if (!param.CastTo(ref colorGradient))
                    {
                        colorGradient = GH_Gradient.EarthlyBrown();
                    }
                }
            }

            int seed = 1;
            // Literal 15 is the seed input's position in the registration order.
            DA.GetData(15, ref seed);
            
            // A single instance is configured once and then shared by the parallel sampling loop
            // and the scalar-field delegate.
            var noise = new FastNoiseLite();

            noise.SetSeed(seed);

            // Set Noise Type
            switch (index_NoiseType)
            {
                // An index outside 0 to 5 matches no case, so the noise type stays at whatever the
                // new instance already holds; the same holds for every switch below.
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

            // The setters take float, so each double input is narrowed here.
            noise.SetFrequency((float) frequency);
            noise.SetFractalLacunarity((float) lacunarity);
            noise.SetFractalGain((float) gain);
            noise.SetFractalOctaves(octaveCount);
            noise.SetFractalPingPongStrength((float) fractalPingPongStrength);
            // Set Fractal Type
            switch (index_FractalType)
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
                // Indices 4 and 5 come only from a connected integer, since the value list above
                // offers just 0 to 3.
                case 4:
                    noise.SetFractalType(FastNoiseLite.FractalType.DomainWarpIndependent);
                    break;
                case 5:
                    noise.SetFractalType(FastNoiseLite.FractalType.DomainWarpProgressive);
                    break;
            }

            // Set CellularDistance Function
            switch (index_CD)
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

            switch (index_CellReturn)
            {
                // Cellular return and distance settings are set whatever the noise type; they
                // shape the output when the Cellular type (index 0) is chosen.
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
            noise.SetCellularJitter((float) cellularJitter);

            // index_warp is a constant 0, so this switch always selects BasicGrid; no input
            // changes it.
            int index_warp = 0;
            switch (index_warp)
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

            // Domain-warp amplitude is likewise fixed at 1 with no input.
            double warpAplitude = 1;
            noise.SetDomainWarpAmp((float) warpAplitude);

            // Rotation comes from input 2; ImproveXYPlanes (1) is the registered default.
            int index_rotation3d = index_Rotation;
            switch (index_rotation3d)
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


            noise.SetFractalWeightedStrength((float) fractalWeightedStrength);


            // Get Color from each vertex position
            var noiseData = new double[mesh.Vertices.Count];
            // Each iteration writes only its own slot i, and the array length equals the vertex
            // count, so value i always belongs to vertex i in both outputs.
            Parallel.For(0, mesh.Vertices.Count, (i) =>
            {
                // Vertex coordinates are narrowed to float before sampling.
                float x = (float) mesh.Vertices[i].X;
                float y = (float) mesh.Vertices[i].Y;
                float z = (float) mesh.Vertices[i].Z;
                // Inverting negates the sample, for example 0.3 becomes -0.3, so a range of [-1,
                // 1] stays [-1, 1].
                if (invert)
                    noiseData[i] = -noise.GetNoise(x, y, z);
                else
                    noiseData[i] = noise.GetNoise(x, y, z);
            });



            // The colored mesh and the number list both come from the same noiseData array, so
            // colors and values stay in vertex order.
            DA.SetData(0,
                MeshTools.ColorMeshListGradientAutoScale(mesh, noiseData.ToList(),
                    colorGradient));
            DA.SetDataList(1, noiseData.ToList());


            // The method group is bound to the configured noise object, so the delegate samples
            // with every setting made above. Its values do not pass through the invert step in the
            // loop.
            Func<Point3d, double> scalarField = noise.GetNoisePoint3d;
            DA.SetData(2, scalarField);
        }

        protected override System.Drawing.Bitmap Icon => Resources.FastNoiseLiteOnMEshComponent;

        /// <summary>
        /// Grasshopper identifies the component by this Guid in saved definitions, so it must stay
        /// constant.
        /// </summary>
        public override Guid ComponentGuid => new Guid("A11A52C1-92E9-45F3-8E27-57996AEDA324");
    }
}
