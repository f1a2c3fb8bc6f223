/*
 * Splits a mesh into clusters from seed points and outputs both the separate cluster meshes and
 * the raw cluster index array. MeshTools.GetPuzzleClustersIndexes produces the indices. A
 * MeshMultiMaterial built with a border flag of true then turns them into separate meshes without
 * any subdivision step. The colorMeshes flag chooses random coloring; it is toggled from the
 * context menu and stored in the document under Color Meshes.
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
    public class MeshClusterExtComponent : GH_Component
    {
        // ----------------------------------------------------------------
        private bool colorMeshes = true;

        // ----------------------------------------------------------------
        public MeshClusterExtComponent() : base("Cluster Mesh Extended", "ClusterMeshExt", "Split a mesh into clusters", "Nautilus", "Mesh")
        {

        }

        public override GH_Exposure Exposure => GH_Exposure.senary;


        // ----------------------------------------------------------------
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);
            pManager.AddPointParameter("Seeds", "P", "Points as seed for the clusters, if in list all points are seed if in tree, list is for a face", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("RowsNumber", "R", "Number of rows", GH_ParamAccess.item, 10);
            // Limit and Max have defaults and are not marked optional; their values go to the
            // clustering call unchanged.
            pManager.AddIntegerParameter("Limit", "L", "Limit", GH_ParamAccess.item, 10);
            pManager.AddIntegerParameter("Max", "M", "Maximum number of iterations", GH_ParamAccess.item, 30);
            pManager.AddBooleanParameter("Border", "Ab", "Accept the border for clustering", GH_ParamAccess.item, false);
            pManager.AddIntegerParameter("Seed", "Rs", "Seed used for the randomness", GH_ParamAccess.item, 0);
        }

        // ----------------------------------------------------------------
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Clusters", "C", "Clusters as mesh", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Materials", "IF", "Material index per face", GH_ParamAccess.list);
        }

        // ----------------------------------------------------------------
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh mesh = null;
            if(!DA.GetData(0, ref mesh)) { return;}

            GH_Structure<GH_Point> GH_seedPoints;
            if (!DA.GetDataTree(1, out GH_seedPoints)) { return; }

            int iterations = 10;
            // The local named iterations holds the RowsNumber input.
            DA.GetData(2, ref iterations);

            int limit = 0;
            DA.GetData(3, ref limit);

            int max = 0;
            DA.GetData(4, ref max);

            bool acceptBorder = false;
            DA.GetData(5, ref acceptBorder);

            int seed = 0;
            DA.GetData(6, ref seed);

            // Arguments follow the order mesh, seeds, seed, limit, max, row count, border flag,
            // which differs from the input order.
            int[] clusters = MeshTools.GetPuzzleClustersIndexes(mesh, GH_seedPoints, seed, limit, max, iterations, acceptBorder);

            // Color mesh faces based on their clusters
            var mesheMultipleMaterial = new MeshMultiMaterial(mesh, clusters.ToList(), true, 0.01, 5);
            if (colorMeshes)
            {
                // GetSeparateMeshes is called only inside whichever branch runs, and the seed that
                // shaped the clusters also picks the colors.
                DA.SetDataList(0, MeshTools.ColorMeshesRandomlySystemColor(mesheMultipleMaterial.GetSeparateMeshes().ToList(),seed));
            }
            else
            {
                DA.SetDataList(0, mesheMultipleMaterial.GetSeparateMeshes().ToList());
            }

            // The index array is output exactly as the clustering call returned it, whatever the
            // coloring choice.
            DA.SetDataList(1, clusters);
        }

        // ----------------------------------------------------------------
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.ClusterMesExtendedComponent;
            }
        }

        // ----------------------------------------------------------------
        public override Guid ComponentGuid => new Guid("2FA1D647-5167-47BD-A377-9F443327ABF7");

        // ----------------------------------------------------------------
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("Color Meshes", colorMeshes);
            return base.Write(writer);
        }

        // ----------------------------------------------------------------
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            colorMeshes = true;
            // An absent key leaves the true set above, so coloring defaults to on.
            reader.TryGetBoolean("Color Meshes", ref colorMeshes);
            return base.Read(reader);
        }

        // ----------------------------------------------------------------
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            var item = GH_DocumentObject.Menu_AppendItem(menu, "Color Meshes", FooHandler, true, colorMeshes);
            // The check mark follows colorMeshes at the moment the menu is built.
            item.ToolTipText = "Color Meshes";
        }

        // ----------------------------------------------------------------
        protected void FooHandler(Object sender, EventArgs e)
        {
            colorMeshes = !colorMeshes;
            this.ExpireSolution(true);
        }

    }
}
