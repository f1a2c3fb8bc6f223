/*
 * Subdivides one mesh with MeshTools.LoopSubdivide while carrying a per-vertex weight through the
 * subdivision, and outputs the new mesh and its weights. Level, movement option, weight option and
 * power are read from inputs, and each is given an InputTools slider or value list when nothing is
 * wired. The mesh is grey-scale colored by the resulting weights only when weights were supplied.
 * A licence level below 1 hides the component and adds an error message on every solve, though the
 * solve still continues.
 */
using Grasshopper.Kernel;
using ELDEREX;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace Nautilus.MeshMake
{
    /// <summary>
    /// Subdivide a mesh using a Loop method, no densification if weighting for each vertex
    /// </summary>
    public class SubdivideLoopMeshAndWeightsComponent : GH_Component
    {
        GH_Document GrasshopperDocument; IGH_Component Component;

        public SubdivideLoopMeshAndWeightsComponent()
          : base("Subdivide (Loop)", "Subdivide", "Subdivide with triangles a mesh using Loop subdivision, don't forget to weld vertices", "Nautilus", "Mesh")
        { }

        public override GH_Exposure Exposure => SingletonLicence.Instance.GetLicenceLevel() < 1 ? GH_Exposure.hidden : GH_Exposure.senary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh, weld vertices otherwise there will be problems, also use disjoin mesh before", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Level", "L", "Number of subdivisions [0 4]", GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter("Options", "Opt", "Subdivision options,         FullLoop =0, No Move=1, NoMove on Naked Edges=2, Just along Normals =3, Just along Normal for Naked vertex=4", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Weights", "Wv", "Weight for each vertex of the mesh, if not 1 will be set", GH_ParamAccess.list);
            pManager[3].Optional = true;
            pManager.AddIntegerParameter("WeightOptions", "Wo", "Weight options,  Linear=0, Loop Coefficient=1, Inverse Distance Weigthing, use Power=2", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Power", "P", "Power for inverse distance weighting [0.2, 5]", GH_ParamAccess.item, 2);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Subdivided Mesh", "M", "Colored Subdivided Mesh in  black and white", GH_ParamAccess.item);
            pManager.AddNumberParameter("Weights", "Wv", "Weight for each vertex of the subdivided mesh", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (SingletonLicence.Instance.GetLicenceLevel() < 1)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Licence < 1 => Component will output partial results for the weights");

            // Component and the document are assigned before any InputTools call, since those
            // calls take them by reference.
            Component = this;
            GrasshopperDocument = OnPingDocument();

            int inputPlace = 0;
            Mesh mesh = null;
            if (!DA.GetData(inputPlace++, ref mesh))
                return;

            //Context level
            int level = 1;
            inputPlace = 1;
            if (Params.Input[inputPlace].SourceCount == 0)
                InputTools.Slider(ref Component, ref GrasshopperDocument, inputPlace, 11f, 0, 4, 0, 1);
            DA.GetData(inputPlace, ref level);
            // Clamps the level to 0..4, so 7 becomes 4 and -2 becomes 0.
            level = Math.Min(4, Math.Max(0, level));

            int option = 0;
            inputPlace = 2;
            // The list order matches the numbers in the option description, because the chosen
            // integer is cast straight to SubdivideLoopOption below.
            if (Component.Params.Input[inputPlace].SourceCount == 0)
                InputTools.List(ref Component, ref GrasshopperDocument, inputPlace, 11f, new List<string>
                    {
                        "FullLoop",
                        "No Move",
                        "No Move On Naked Vertex",
                        "Just Along Normal",
                        "Just Along Normal for Naked Vertex",

                    });
            DA.GetData(inputPlace, ref option);

            List<double> weightVertices = new List<double>();
            bool isSubdivided = true;
            // Without a weights input, every vertex gets weight 1 and isSubdivided becomes false,
            // which later leaves the output mesh uncolored.
            if (!DA.GetDataList(3, weightVertices))
            {
                isSubdivided = false;
                foreach (Point3f p in mesh.Vertices)
                    weightVertices.Add(1);
            }

            // Fewer weights than vertices stops the solve, for example 8 weights for 10 vertices;
            // extra weights pass this check.
            if (weightVertices.Count < mesh.Vertices.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Not enough weights compared to the number of vertices " + weightVertices.Count.ToString() + " vs " + mesh.Vertices.Count.ToString());
                return;
            }

            int SubdivideLoopWeightNumber = 0;
            inputPlace = 4;
            // This list order follows the weight option description, since the chosen index is
            // cast to SubdivideLoopWeightOption.
            if (Component.Params.Input[inputPlace].SourceCount == 0)
                InputTools.List(ref Component, ref GrasshopperDocument, inputPlace, 11f, new List<string>
                {
                    "Linear",
                    "Loop",
                    "Inverse Distance Weighting",
                });
            DA.GetData(inputPlace, ref SubdivideLoopWeightNumber);

            double SubdivideLoopPower = 2;
            inputPlace = 5;
            if (Params.Input[inputPlace].SourceCount == 0)
                InputTools.Slider(ref Component, ref GrasshopperDocument, inputPlace, 11f, 0.5, 5, 1, 2);
            DA.GetData(inputPlace, ref SubdivideLoopPower);

            // Item1 of the returned pair is the subdivided mesh and Item2 its weights, and both
            // outputs are read from them.
            var subdivde = MeshTools.LoopSubdivide(mesh, weightVertices, (SubdivideLoopWeightOption)SubdivideLoopWeightNumber, SubdivideLoopPower, level, (SubdivideLoopOption)option);

            // Coloring uses the subdivided weights and happens only when the user supplied
            // weights; the weights output is written in both cases.
            DA.SetData(0, !isSubdivided ? subdivde.Item1 : MeshTools.ColorMeshListGreyScale(subdivde.Item1, subdivde.Item2));
            DA.SetDataList(1, subdivde.Item2);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.SubdivideLoopMeshAndWeightsComponent;

        public override Guid ComponentGuid => new Guid("358A9D4A-6FB6-47CF-9189-B47042D37F60");
    }
}
