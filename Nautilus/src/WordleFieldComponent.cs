/*
 * Places field-oriented objects on a sheet. Every item of the object tree is converted to a mesh,
 * and the meshes are regrouped into branches numbered by branch order. The field, sheet mesh and
 * clamped settings are then passed to ELDEREX.Wordle.WordleNesting. Each placement comes back as a
 * pair of indexes, which is combined into one index into the flattened object list, assuming each
 * branch holds as many objects as the first. Unwired random inputs get toggle buttons through
 * InputTools, and a Stopwatch posts input, calculation and output times as one blank-level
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
using Grasshopper.Kernel.Data;

namespace Nautilus
{
    public class WordleFieldComponent : GH_Component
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
        public WordleFieldComponent()
          : base("Wordle and Field", "WordleField",
              "Place randomly different objects on sheet represented by an the projection on XY plane of an object, objects are placed depending on the field direction",
              "Nautilus", "Populate")
        { }

        /// <summary>
        /// Adds the ability to hide a component on the canvas
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The flattened Index output multiplies by the size of branch 0, so it only lines up
            // with the tree when branch counts are equal.
            pManager.AddGeometryParameter("Objects", "Objects", "Objects that will be placed, on each branch put a list of rotated objects, first object is for X direction then turn anticlockwize. SAME NUMBER ON EACH BRANCH", GH_ParamAccess.tree);
            pManager.AddGeometryParameter("Sheet", "Sheet", "A geometry that will be projected on XY plane", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Random Placement", "RndPlace", "If true, the next place is random", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Random Object", "RndObj", "if true at each step a random object is choosen on the list", GH_ParamAccess.item, true);
            pManager.AddIntegerParameter("Seed", "Seed", "Seed", GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter("Trys", "Trys", "Number of trys [1, 100 000 000]", GH_ParamAccess.item, 1000000);
            pManager.AddIntegerParameter("nDiv", "nDiv", "Number of pixels", GH_ParamAccess.item, 800);
            // A field is required; without one SolveInstance stops before the calculation.
            pManager.AddFieldParameter("Field", "Field", "Field used for orienting geometry", GH_ParamAccess.item);


        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Each value is the branch index times the objects per branch, plus the position in
            // the branch.
            pManager.AddIntegerParameter("Index", "Index", "Indexes in flattened list of objects", GH_ParamAccess.list);
            pManager.AddPointParameter("Points", "Vector", "Movement of objects, use Item class then Move to place objects", GH_ParamAccess.list);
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

            GH_Structure<IGH_GeometricGoo> geometryGoos;
            if (!DA.GetDataTree(0, out geometryGoos)) { return; }
            // Converted to a DataTree so branches can be walked by position with Branch(i).
            Grasshopper.DataTree<IGH_GeometricGoo> geometries_ = ELDEREX.GrasshopperTools.GH_Structure_GeometricGoo_to_DataTree(geometryGoos);
            Grasshopper.DataTree<Mesh> meshes = new Grasshopper.DataTree<Mesh>();
            // Branches are walked in order and their meshes go on path {i}, so original paths are
            // dropped: branches {0;3} and {2} become {0} and {1}.
            for (int i = 0; i < geometries_.BranchCount; i++)
            {
                for (int j = 0; j < geometries_.Branch(i).Count; j++)
                {
                    Mesh mesh_candidate = null;
                    if (Grasshopper.Kernel.GH_Convert.ToMesh(geometries_.Branch(i)[j], ref mesh_candidate, Grasshopper.Kernel.GH_Conversion.Both))
                    {
                        meshes.Add(mesh_candidate, new Grasshopper.Kernel.Data.GH_Path(i));
                    }
                    else
                    {
                        // Unlike the plain Wordle component, any object that cannot become a mesh
                        // aborts the whole solve with an exception naming its branch and index.
                        throw new System.Exception("not possible to convert geometry to mesh in branch n°" + i.ToString() + " and index=" + j.ToString());
                    }

                }
            }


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
            // For example, 0 becomes 1 and 500000000 becomes 100000000.
            tryCount = Math.Min(100000000, Math.Max(1, tryCount));
            int nDiv = 800;
            DA.GetData(6, ref nDiv);
            // For example, 5 becomes 10 and 5000 becomes 2000.
            nDiv = Math.Min(2000, Math.Max(10, nDiv));
            GH_Field field = new GH_Field();
            // Without a field the solve ends before any timing message or output.
            if (!DA.GetData(7, ref field)) { return; }


            stopWatch.Stop();
            TimeSpan ts = stopWatch.Elapsed;
            string final_msg = "Time taken for inputs h:m:s:: " + ts.ToString("m\\:ss\\.fff");
            stopWatch.Reset();
            stopWatch.Start();

            // Item1 feeds the point output, Item2 and Item3 are combined into flattened indexes,
            // and Item4 becomes the pixel mesh vertices.
            Tuple<List<Point3d>, List<int>, List<int>, List<Point3d>, List<int>> results = ELDEREX.Wordle.WordleNesting(meshes, mesh, field, tryCount, ranpmc_value, ranobj_value, seed, nDiv);
            stopWatch.Stop();
            ts = stopWatch.Elapsed;
            final_msg = final_msg + "\nTime taken for calculation h:m:s: : " + ts.ToString("m\\:ss\\.fff");
            stopWatch.Reset();
            stopWatch.Start();
            List<int> indexes_flattened = new List<int>();
            List<int> indexes_t1 = results.Item2;
            List<int> indexes_t2 = results.Item3;
            // Objects per branch are taken from branch 0 alone.
            int number_of_geom = meshes.Branch(0).Count;
            for (int i = 0; i < indexes_t1.Count; i++)
            {
                // For example, with 4 objects per branch, Item2 value 2 and Item3 value 3 give
                // 2*4+3 = 11, the twelfth item of the flattened tree.
                indexes_flattened.Add(indexes_t1[i] * number_of_geom + indexes_t2[i]);
            }


            DA.SetDataList(0, indexes_flattened);
            DA.SetDataList(1, results.Item1);
            Mesh pixels_mesh = new Mesh();
            // Only vertices are added, so this mesh has no faces.
            pixels_mesh.Vertices.AddVertices(results.Item4);
            DA.SetData(2, pixels_mesh);


            stopWatch.Stop();
            ts = stopWatch.Elapsed;
            final_msg = final_msg + "\nTime taken for outputs h:m:s: : " + ts.ToString("m\\:ss\\.fff");
            // One message collects all three timings, each in minutes, seconds and milliseconds.
            AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, final_msg);

        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.WordleFieldDocument;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("AEF923B5-E0E0-4A58-84E9-40F43C2F83E7");
    }
}
