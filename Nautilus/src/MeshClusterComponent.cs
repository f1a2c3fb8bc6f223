/*
 * Grows mesh clusters from a tree of seed points with MeshTools.GrowMeshFromDataTreeOfPoints. It
 * outputs them as a list of meshes, along with a tree of lines that the same call fills through a
 * ref argument. Clusters are randomly colored by a seed when the colorMeshes flag is on. That flag
 * is flipped from the context menu and saved and restored with the document under the Color Meshes
 * key.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;
using ELDEREX;
using System.Windows.Forms;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Nautilus
{
    public class MeshClusterComponent : GH_Component
    {

        // ----------------------------------------------------------------
        private bool colorMeshes = true;

        // ----------------------------------------------------------------
        public MeshClusterComponent() : base("Cluster Mesh", "ClusterMesh", "Cluster a mesh in differents meshes", "Nautilus", "Mesh")
        {

        }

        // ----------------------------------------------------------------
        public override GH_Exposure Exposure => GH_Exposure.senary;

        // ----------------------------------------------------------------
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);
            pManager.AddPointParameter("Seeds", "P", "Points as seed for the clusters, if in list all points are seed if in tree, list is for a face", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("RowsNumber", "R", "Number of rows", GH_ParamAccess.item, 10);
            pManager.AddIntegerParameter("Seed", "S", "Seed for the coloring", GH_ParamAccess.item, 111);
        }

        // ----------------------------------------------------------------
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddLineParameter("Lines", "L", "Lines linking the faces", GH_ParamAccess.tree);
            pManager.AddMeshParameter("Meshes Clusters", "M", "Mesh clusters", GH_ParamAccess.list);
        }

        // ----------------------------------------------------------------
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh mesh = null;
            // Starts at 1, but the RowsNumber input has a registered default of 10 that GetData
            // writes over it.
            int rowNumber = 1;
            if(!DA.GetData(0, ref mesh)) { return;}

            GH_Structure<GH_Point> GH_seedPoints;
            // Seeds are read as a tree; without them the solve stops before any output is set.
            if(!DA.GetDataTree(1, out GH_seedPoints)) { return;}

            DA.GetData(2, ref rowNumber);

            int seed = 111;
            DA.GetData(3, ref seed);

            // Created empty and passed by ref so the growth call can fill it.
            DataTree<Line> lines_tree = new DataTree<Line>();
            var meshes = MeshTools.GrowMeshFromDataTreeOfPoints(mesh, GH_seedPoints, rowNumber, ref lines_tree);

            // The line tree is set in both cases; only the mesh output depends on colorMeshes.
            DA.SetDataTree(0, lines_tree);
            if (colorMeshes)
            {
                // The seed defaults to 111 and is used here only for coloring, not for growing the
                // clusters.
                DA.SetDataList(1, MeshTools.ColorMeshesRandomlySystemColor(meshes, seed));
            }
            else
            {
                DA.SetDataList(1, meshes);

            }
        }

        // ----------------------------------------------------------------
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.ClusterMeshComponent;
            }
        }

        // ----------------------------------------------------------------
        public override Guid ComponentGuid => new Guid("E9EC11E8-B649-4099-AD48-0524B61E25F5");

        // ----------------------------------------------------------------
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("Color Meshes", colorMeshes);
            return base.Write(writer);
        }

        // ----------------------------------------------------------------
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Defaults to true before reading, so files lacking the key keep coloring on.
            colorMeshes = true;
            reader.TryGetBoolean("Color Meshes", ref colorMeshes);
            return base.Read(reader);
        }

        // ----------------------------------------------------------------
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            var item = GH_DocumentObject.Menu_AppendItem(menu, "Color Meshes", FooHandler, true, colorMeshes);
            item.ToolTipText = "Color Meshes";
        }

        // ----------------------------------------------------------------
        protected void FooHandler(Object sender, EventArgs e)
        {
            colorMeshes = !colorMeshes;
            // Recomputes the solution so the toggle takes effect without any new input.
            this.ExpireSolution(true);
        }

    }
}
