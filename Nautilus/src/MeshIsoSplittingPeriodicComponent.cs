/*
 * Grasshopper component that cuts one mesh into sub-meshes at threshold values of a per-vertex
 * scalar field, with optional wrap-around of the scalar domain. SolveInstance rejects invalid
 * meshes and weight lists whose length differs from the vertex count, fills in a default threshold
 * when none is given, and then hands everything to ELDEREX.MeshTools.MeshIsoSplitting_Periodic.
 * The colorMeshes field is shared by the solve, the context menu and file save/load. It decides
 * whether the result list goes through a seeded random-coloring helper before output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using ELDEREX;

using Rhino.Geometry;

using Nautilus.Properties;


namespace Nautilus
{
    public class MeshIsoSplittingPeriodicComponent : GH_Component
    {
        /// <summary>
        /// Read by SolveInstance to choose between colored and plain output. It is flipped by
        /// OnColorMeshesToggle and saved under the "Color Meshes" key in Write and Read.
        /// </summary>
        private bool colorMeshes = true;

        public MeshIsoSplittingPeriodicComponent() : base("Mesh Iso Splitting to Meshes", "MeshIsoSplit", "Split a mesh into multiple sub-meshes based on vertex scalar values, with optional periodic domain wrapping.", "Nautilus", "Mesh")
        {
        }

        // Exposure
        public override GH_Exposure Exposure { get { return GH_Exposure.septenary; } }

        // Input Parameters
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Welded mesh to split (vertices match topology vertices)", GH_ParamAccess.item);
            pManager.AddNumberParameter("Weights Vertices", "Wv", "Scalar weights on vertices (one value per vertex)", GH_ParamAccess.list);
            // The returned index is kept so this input alone can be made optional here. Leaving it
            // empty triggers the midpoint fallback in SolveInstance.
            int tempInd = pManager.AddNumberParameter("Iso Values", "I", "Iso thresholds for contour cuts. If omitted, median value is used.", GH_ParamAccess.list);
            pManager[tempInd].Optional = true;
            pManager.AddNumberParameter("Tolerance", "T", "Geometric distance tolerance for vertex snapping", GH_ParamAccess.item, 1e-6);
            pManager.AddBooleanParameter("Periodic", "Per", "Enable circular/periodic wrapping across domain boundaries (e.g., [0, 1[ or angles)", GH_ParamAccess.item, true);
            pManager.AddNumberParameter("Period Min", "PMin", "Lower bound of periodic domain", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("Period Max", "PMax", "Upper bound of periodic domain", GH_ParamAccess.item, 1.0);
            pManager.AddBooleanParameter("Parallel", "P", "Execute iso-band extraction in parallel", GH_ParamAccess.item, true);
            tempInd = pManager.AddIntegerParameter("Seed", "S", "Seed for random sub-mesh coloring", GH_ParamAccess.item, 555);
            // These indices follow the registration order above, and SolveInstance reads inputs by
            // the same numbers. Inserting or reordering an input means updating both places.
            pManager[3].Optional = true; // tolerance
            pManager[4].Optional = true; // periodic
            pManager[5].Optional = true; // min
            pManager[6].Optional = true; // max
            pManager[7].Optional = true; // parallel
            pManager[8].Optional = true; // seed
        }

        // Output Parameters
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Meshes", "M", "Iso Split Sub-Meshes", GH_ParamAccess.list);
        }

        // Main Execution Run
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // 1. Get Required Input Mesh
            Mesh rawMesh = null;
            // With no mesh, the component returns without a message and leaves its output empty.
            if (!DA.GetData(0, ref rawMesh)) return;

            // 2. Get Weights List
            var weightsList = new List<double>();
            if (!DA.GetDataList(1, weightsList)) return;

            if (rawMesh == null || !rawMesh.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Provided mesh is null or invalid!");
                return;
            }

            // Weights are matched to vertices by index, so the counts must be equal. For example,
            // a mesh with 120 vertices needs exactly 120 weights.
            if (weightsList.Count != rawMesh.Vertices.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Weight count ({weightsList.Count}) does not match vertex count ({rawMesh.Vertices.Count})!");
                return;
            }

            // 3. Get Iso Value Thresholds
            var isoValues = new List<double>();
            // Covers both an unconnected input and an empty list. Example: weights 2, 5 and 9 give
            // a single threshold of (2 + 9) / 2 = 5.5.
            if (!DA.GetDataList(2, isoValues) || isoValues.Count == 0)
            {
                // If user does not supply iso values, default to simple midpoint split
                isoValues.Clear();
                isoValues.Add((weightsList.Min() + weightsList.Max()) / 2.0);
            }

            // 4. Get Optional Parameters
            double tolerance = 1e-6;
            // Each optional read keeps the local default when the input has no data. These
            // defaults match the ones registered in RegisterInputParams.
            DA.GetData(3, ref tolerance);

            bool periodic = true;
            DA.GetData(4, ref periodic);

            // minIso and maxIso are the bounds of the periodic domain. They are passed on even
            // when periodic is false.
            double minIso = 0.0;
            DA.GetData(5, ref minIso);

            double maxIso = 1.0;
            DA.GetData(6, ref maxIso);

            bool parallel = true;
            DA.GetData(7, ref parallel);

            int seed = 555;
            DA.GetData(8, ref seed);

            // 5. Execute core tool from ELDEREX
            // Convert weights list to a readonly IList
            IReadOnlyList<double> weightsArray = weightsList;
            // List<double> already implements IReadOnlyList<double>, so the list is passed as is.
            // No copy is made here.
            Mesh[] subMeshes = ELDEREX.MeshTools.MeshIsoSplitting_Periodic(rawMesh, weightsArray, isoValues, tolerance, periodic, minIso, maxIso, parallel);

            // A null or empty result raises a warning and sets no output.
            if (subMeshes == null || subMeshes.Length == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Iso-splitting produced no output meshes.");
                return;
            }

            // 6. Output Results (with optional color assignment)
            var resultList = subMeshes.ToList();
            // The seed makes the coloring repeat from run to run. The same seed and the same
            // meshes give the same colors.
            if (colorMeshes)
            {
                DA.SetDataList(0, ELDEREX.MeshTools.ColorMeshesRandomlySystemColor(resultList, seed));
            }
            else
            {
                DA.SetDataList(0, resultList);
            }
        }

        // Icon
        protected override Bitmap Icon
        {
            get
            {
                return Resources.MeshIsoSplittingComponent;
            }
        }

        // GUID
        public override Guid ComponentGuid
        {
            get { return new Guid("89EECCAC-71B9-479A-8D5E-DC1CCE53CDD2"); }
        }

        #region Serialization / Customization

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("Color Meshes", colorMeshes);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Defaulting to true before TryGetBoolean means files saved without this key load with
            // coloring on.
            colorMeshes = true;
            reader.TryGetBoolean("Color Meshes", ref colorMeshes);
            return base.Read(reader);
        }

        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            // The item's checked state mirrors colorMeshes, so the menu always shows the current
            // mode.
            var colorItem = GH_DocumentObject.Menu_AppendItem(menu, "Color Meshes", OnColorMeshesToggle, true, colorMeshes);
            colorItem.ToolTipText = "Randomly color output sub-meshes for visual distinction";
        }

        private void OnColorMeshesToggle(object sender, EventArgs e)
        {
            colorMeshes = !colorMeshes;
            // ExpireSolution(true) reruns SolveInstance, so the output switches between colored
            // and plain meshes at once.
            ExpireSolution(true);
        }

        #endregion
    }
}
