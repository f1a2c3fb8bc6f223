/*
 * Splits a mesh into clusters grown from seed points, subdivides them, and outputs each cluster as
 * its own mesh, optionally randomly colored. SolveInstance gets a cluster index array from
 * MeshTools.GetPuzzleClustersIndexes, feeds it to a MeshMultiMaterial, subdivides by the Level
 * input and separates the result. The licence level is checked twice. Below 1 it hides the
 * component, and at solve time it adds an error message while still producing output, which passes
 * through the licence singleton before being set. The colorMeshes flag is shared by the menu item,
 * the solve and serialisation.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Linq;
using ELDEREX;
using System.Windows.Forms;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Nautilus
{
    public class MeshClusterAndSmoothComponent : GH_Component
    {

        // ----------------------------------------------------------------
        private bool colorMeshes = true;

        // ----------------------------------------------------------------
        public MeshClusterAndSmoothComponent() : base("Cluster then Smooth", "SmoothClusters", "Split a mesh into smoothed clusters", "Nautilus", "Mesh")
        {

        }

        // ----------------------------------------------------------------
        public override GH_Exposure Exposure
        {
            get
            {
                int level = ELDEREX.SingletonLicence.Instance.GetLicenceLevel();
                // Below level 1 the component gets hidden exposure instead of the sixth toolbar
                // group.
                if (level < 1) { return GH_Exposure.hidden; }
                return GH_Exposure.senary;
            }
        }

        // ----------------------------------------------------------------
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);
            pManager.AddPointParameter("Seeds", "P", "Points as seed for the clusters, if in list all points are seed if in tree, list is for a face", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("RowsNumber", "R", "Number of rows", GH_ParamAccess.item, 10);
            pManager.AddIntegerParameter("Limit", "L", "Limit", GH_ParamAccess.item, 10);
            pManager.AddIntegerParameter("Max", "M", "Maximum number of iterations", GH_ParamAccess.item, 30);
            pManager.AddBooleanParameter("Border", "Ab", "Accept the border for clustering", GH_ParamAccess.item, false);
            pManager.AddIntegerParameter("Seed", "Rs", "Seed used for the randomness", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("Level", "Ls", "The number of subdividing iterations [0, 1, 2, 4]", GH_ParamAccess.item, 1);
            pManager.AddBooleanParameter("FixedBorder", "Fb", "If fixed not smoothed", GH_ParamAccess.item, true);
        }

        // ----------------------------------------------------------------
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Clusters", "C", "Smooth clusters", GH_ParamAccess.list);
        }

        // ----------------------------------------------------------------
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int level = ELDEREX.SingletonLicence.Instance.GetLicenceLevel();
            
            // Add a runtime message if the level is less than 1
            if (level < 1)
            {
                // The error is only a message; the solve continues, so meshes are still output.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Licence < 1 => Component will output partial results");
            }

            Mesh mesh = null;
            if(!DA.GetData(0, ref mesh)) { return;}

            GH_Structure<GH_Point> GH_seedPoints;
            if (!DA.GetDataTree(1, out GH_seedPoints)) { return; }

            // The local named iterations holds the RowsNumber input, whose registered default is
            // 10.
            int iterations = 10;
            DA.GetData(2, ref iterations);

            // The registered defaults 10 and 30 replace these zeros whenever the Limit and Max
            // inputs are unconnected.
            int limit = 0;
            DA.GetData(3, ref limit);

            int max = 0;
            DA.GetData(4, ref max);

            bool acceptBorder = false;
            DA.GetData(5, ref acceptBorder);

            int seed = 0;
            DA.GetData(6, ref seed);

            int numberOfLayers = 0;
            // numberOfLayers carries the Level input and is passed to GetSubdividedMesh.
            DA.GetData(7, ref numberOfLayers);

            bool fixedBorder = true;
            DA.GetData(8, ref fixedBorder);

            // The argument order differs from the input order: the random seed comes before limit
            // and max, and the row count follows them.
            int[] clusters = MeshTools.GetPuzzleClustersIndexes(mesh, GH_seedPoints, seed, limit, max, iterations, acceptBorder);

            // fixedBorder comes from input 8, while 0.01 and 5 are fixed arguments the component
            // does not expose.
            var mesheMultipleMaterial = new MeshMultiMaterial(mesh,clusters.ToList(), fixedBorder, 0.01, 5);
            // Subdivision runs on the whole multi-material mesh first, and the split into separate
            // meshes happens afterwards.
            var separateMeshes = mesheMultipleMaterial.GetSubdividedMesh(numberOfLayers).GetSeparateMeshes().ToList();

            // The separated list passes through the licence singleton with argument 1 before
            // either output branch, so colored and plain outputs both use the limited list.
            var limitedMeshes = SingletonLicence.Instance.ApplyLicenceToListOfMeshes(separateMeshes,1);

            if (colorMeshes)
            {
                // The same seed drives both clustering and coloring, so one seed value reproduces
                // both.
                DA.SetDataList(0, MeshTools.ColorMeshesRandomlySystemColor(limitedMeshes, seed));
            }
            else
            {
                DA.SetDataList(0, limitedMeshes);
            }
        }

        // ----------------------------------------------------------------
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.ClusterMeshAndSmoothComponent;
            }
        }

        // ----------------------------------------------------------------
        public override Guid ComponentGuid => new Guid("A4DB7AF6-80E8-4F6B-9460-24B060C76168");

        // ----------------------------------------------------------------
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Persisted under the key Color Meshes, the same key Read looks for.
            writer.SetBoolean("Color Meshes", colorMeshes);
            return base.Write(writer);
        }

        // ----------------------------------------------------------------
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Reset to true first, so a file saved without the key opens with coloring on;
            // TryGetBoolean leaves the value alone when the key is absent.
            colorMeshes = true;
            reader.TryGetBoolean("Color Meshes", ref colorMeshes);
            return base.Read(reader);
        }

        // ----------------------------------------------------------------
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            // The item is enabled and its check mark mirrors colorMeshes; clicks go to FooHandler.
            var item = GH_DocumentObject.Menu_AppendItem(menu, "Color Meshes", FooHandler, true, colorMeshes);
            item.ToolTipText = "Color Meshes";
        }

        // ----------------------------------------------------------------
        protected void FooHandler(Object sender, EventArgs e)
        {
            colorMeshes = !colorMeshes;
            // Expiring with recompute set to true makes the new coloring choice show immediately.
            this.ExpireSolution(true);
        }
    }
}
