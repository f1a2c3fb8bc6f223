/*
 * Places input objects on a sheet by running ELDEREX.Wordle.WordleNesting, then maps the results
 * back to the caller's list. Objects that GH_Convert.ToMesh cannot turn into meshes are dropped. A
 * filtered-to-original index list then lets each returned index be reported against the original
 * input list. The sheet must also convert to a mesh. The two random inputs get toggle buttons
 * through InputTools when unwired, and the try and pixel counts are clamped. A Stopwatch times
 * input reading, calculation and output separately and posts the three times as one blank-level
 * message.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Diagnostics;
using Grasshopper.Kernel.Types;
using static ELDEREX.Wordle;

namespace Nautilus
{
    public class WordleComponent : GH_Component
    {
        /// <summary>
        /// Refreshed each solve and passed by reference, with Component, to
        /// InputTools.ToggleButton.
        /// </summary>
        GH_Document GrasshopperDocument;
        IGH_Component Component;

        /// <summary>
        /// Public Constructor
        /// </summary>
        public WordleComponent()
          : base("Wordle", "Wordle",
              "Place randomly different object on sheet represented by an the projection on XY plane of an object, object can be repeated",
              "Nautilus", "Populate")
        { }

        /// <summary>
        /// Adds the ability to hide a component on the canvas
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Objects", "Objects", "Objects that will be placed", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Sheet", "Sheet", "A geometry that will be projected", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Random Placement", "RndPlace", "If true, the next place is random", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Random Object", "RndObj", "if true at each step a random object is choosen on the list", GH_ParamAccess.item, true);
            pManager.AddIntegerParameter("Seed", "Seed", "Seed", GH_ParamAccess.item, 1);
            // Clamped in SolveInstance to [1, 100000000].
            pManager.AddIntegerParameter("Trys", "Trys", "Number of trys [1, 100 000 000]", GH_ParamAccess.item, 1000000);
            // Clamped in SolveInstance to [10, 2000].
            pManager.AddIntegerParameter("nDiv", "nDiv", "Number of pixels", GH_ParamAccess.item, 800);


        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Indexes", "Index", "Indexes of objects", GH_ParamAccess.list);
            pManager.AddPointParameter("Points", "Vector", "Movement of objects", GH_ParamAccess.list);
            // Hidden by default; it carries the returned points as vertices only.
            pManager.AddMeshParameter("Pixels", "Pixels", "Positions included in a mesh (hidden)", GH_ParamAccess.item);
            pManager.HideParameter(2);

        }


        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            List<IGH_GeometricGoo> geometryGoos = new List<IGH_GeometricGoo>();
            List<Mesh> meshes_in_input = new List<Mesh>();
            // A missing object list ends the solve with no outputs.
            if (!DA.GetDataList(0, geometryGoos)) { return; }
            int[] indexes_in_output = new int[geometryGoos.Count];
            // index_filtered_meshes[k] holds the original input position of the k-th converted
            // mesh and is used to translate WordleNesting indexes back.
            List<int> index_filtered_meshes = new List<int>();
            int splittercurves = 0;
            for (int i = 0; i < geometryGoos.Count; i++)
            {
                indexes_in_output[i] = -1;
                Mesh mesh_candidate = null;
                // Conversion allows both primary and secondary conversions; items that fail are
                // left out of meshes_in_input and index_filtered_meshes.
                if (Grasshopper.Kernel.GH_Convert.ToMesh(geometryGoos[i], ref mesh_candidate, Grasshopper.Kernel.GH_Conversion.Both))
                {
                    indexes_in_output[i] = splittercurves;
                    index_filtered_meshes.Add(i);
                    meshes_in_input.Add(mesh_candidate);
                    splittercurves += 1;
                }

            }
            // If nothing converted there is nothing to place, so the solve ends.
            if (meshes_in_input == null || meshes_in_input.Count == 0) { return; }
            IGH_GeometricGoo ghb2 = null;
            DA.GetData(1, ref ghb2);
            Mesh mesh = null;
            // The sheet's GetData result is not checked; a sheet that does not convert to a mesh
            // ends the solve here.
            if (!Grasshopper.Kernel.GH_Convert.ToMesh(ghb2, ref mesh, Grasshopper.Kernel.GH_Conversion.Both)) { return; }


            ////new UI Buttons
            Component = this;
            GrasshopperDocument = OnPingDocument();

            bool ranpmc_value = true;
            int ranpmc_dex = 2;
            // A toggle button is attached only while the input is unwired; the value is read
            // afterwards either way, keeping true if GetData yields nothing.
            if (Component.Params.Input[ranpmc_dex].SourceCount == 0) { InputTools.ToggleButton(ref Component, ref GrasshopperDocument, ranpmc_dex, 11, ranpmc_value); }
            DA.GetData(ranpmc_dex, ref ranpmc_value);

            bool ranobj_value = true;
            int ranobj_dex = 3;
            if (Component.Params.Input[ranobj_dex].SourceCount == 0) { InputTools.ToggleButton(ref Component, ref GrasshopperDocument, ranobj_dex, 11, ranobj_value); }
            DA.GetData(ranobj_dex, ref ranobj_value);

            int seed = 1;
            DA.GetData(4, ref seed);
            int tryCount = 100000000;
            DA.GetData(5, ref tryCount);
            // For example, 0 becomes 1, 500000000 becomes 100000000 and 1000000 stays.
            tryCount = Math.Min(100000000, Math.Max(1, tryCount));
            int nDiv = 800;
            DA.GetData(6, ref nDiv);
            // For example, 5 becomes 10, 5000 becomes 2000 and 800 stays.
            nDiv = Math.Min(2000, Math.Max(10, nDiv));
            stopWatch.Stop();
            TimeSpan ts = stopWatch.Elapsed;
            // The format prints minutes, seconds and milliseconds, so 65.25 s shows as 1:05.250.
            string final_msg = "Time taken for inputs h:m:s:: " + ts.ToString("m\\:ss\\.fff");
            // Reset and restart so the next reading covers only the nesting call.
            stopWatch.Reset();
            stopWatch.Start();
            // Item1 feeds the point output, Item2 holds indexes into meshes_in_input, and Item3
            // holds the points that become the pixel mesh.
            Tuple<List<Point3d>, List<int>, List<Point3d>> results = ELDEREX.Wordle.WordleNesting(meshes_in_input, mesh, tryCount, ranpmc_value, ranobj_value, seed, nDiv);
            List<int> index_from_wordle = results.Item2;
            List<int> out_index = new List<int>();
            for (int i = 0; i < index_from_wordle.Count; i++)
            {
                // For example, inputs [A, B, C] where B fails conversion give
                // index_filtered_meshes [0, 2], so a returned index 1 is reported as 2.
                out_index.Add(index_filtered_meshes[index_from_wordle[i]]);
            }
            stopWatch.Stop();
            ts = stopWatch.Elapsed;
            final_msg = final_msg + "\nTime taken for calculation h:m:s: : " + ts.ToString("m\\:ss\\.fff");
            stopWatch.Reset();
            stopWatch.Start();
            DA.SetDataList(0, out_index);
            DA.SetDataList(1, results.Item1);
            Mesh pixels_mesh = new Mesh();
            // Only vertices are added, so this mesh has no faces.
            pixels_mesh.Vertices.AddVertices(results.Item3);
            DA.SetData(2, pixels_mesh);
            stopWatch.Stop();
            ts = stopWatch.Elapsed;
            final_msg = final_msg + "\nTime taken for outputs h:m:s: : " + ts.ToString("m\\:ss\\.fff");
            AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, final_msg);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.WordleDocument;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("26D1899A-B899-424B-BF99-5BA1FDD79EC7");
    }
}
