using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using ELDEREX;
using System.Drawing;
using System.Windows.Forms;
using GH_IO.Serialization;

namespace Nautilus.CurveOnMesh
{
    // Custom Grasshopper component: select faces rings from vertex input on Mesh DataTree
    public class FaceRingsFromMultipleMeshesComponent : GH_Component
    {
        // Flag to color meshes randomly (toggled via menu, persisted with the document)
        private bool colorMeshes = true;

        // Constructor: register component name, shortcut, category, and location
        public FaceRingsFromMultipleMeshesComponent()
          : base("Faces Ring From Multiple Meshes", "FacesRingTree",
              "Grow rings of mesh starting from vertex inputs for a tree of meshes",
                "Nautilus", "CurveOnMesh")
        { }

        // Exposure: toolbar panel placement
        public override GH_Exposure Exposure => GH_Exposure.senary;

        // Register input parameters: Meshes, VertexIndex, Limit, Seed
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // DataTree of input meshes
            pManager.AddMeshParameter("Meshes", "M",
                "DataTree of Meshes", GH_ParamAccess.tree);

            // Vertex source (index / point / curve). Multiple per mesh via DataTree
            pManager.AddGenericParameter("Vertex Index", "Iv",
                "DataTree of Vertex Index / Points / Curves per mesh", GH_ParamAccess.tree);
            // Unwired or unmatched vertex input falls back to vertex 0 for each mesh.
            pManager[1].Optional = true;

            // Maximum number of rings to extract (per mesh & vertex source)
            pManager.AddIntegerParameter("Limit", "L",
                "Number to limit the number of rings", GH_ParamAccess.item, 10000);

            // Seed for random coloring
            pManager.AddIntegerParameter("Seed", "S",
                "Seed for the coloring", GH_ParamAccess.item, 1);
        }

        // Register output parameters: FaceIndices, Rings, Weights
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Branches of face indices, path matches input mesh path + ring index
            pManager.AddIntegerParameter("Faces Index", "If",
                "DataTree of Faces Indexes (Branch paths match input mesh path + ring index)",
                GH_ParamAccess.tree);

            // Output meshes DataTree; each ring branch contains its mesh
            pManager.AddMeshParameter("Rings", "R",
                "Rings as DataTree of Meshes", GH_ParamAccess.tree);

            // Wights on computing from vertex for each mesh in tree
            pManager.AddNumberParameter("Weights", "Wv",
                "Weights on vertices per mesh path",
                GH_ParamAccess.tree);
        }

        // Main execution: iterate meshes and vertex sources, compute rings, assign outputs
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Retrieve mesh DataTree
            if (!DA.GetDataTree(0, out GH_Structure<GH_Mesh> meshTree)) return;

            // Retrieve vertex source DataTree
            DA.GetDataTree(1, out GH_Structure<IGH_Goo> vertexTree);

            // Retrieve ring count limit
            int limit = 10000;
            // The limit is a single item that applies to every mesh and vertex source.
            DA.GetData(2, ref limit);

            // Retrieve seed
            int seed = 1;
            DA.GetData(3, ref seed);

            // Outputs
            var faceTree = new DataTree<int>();
            var ringMeshTree = new DataTree<Mesh>();
            var valuesTree = new DataTree<double>();

            // Results of the vertex index conversion
            List<int> inds = null;
            // inds and error are shared across all meshes and overwritten by each conversion call.
            string error = null;

            for (int mi = 0; mi < meshTree.Paths.Count; mi++)
            {
                var meshPath = meshTree.Paths[mi];
                var meshBranch = meshTree.Branches[mi];

                for (int mj = 0; mj < meshBranch.Count; mj++)
                {
                    var goo = meshBranch[mj];
                    // Both goo and its Value are checked for null here.
                    var mesh = goo?.Value;
                    if (mesh == null) continue;

                    // Branch Path
                    GH_Path branchPath = (meshTree.Branches.Count > 1 || meshBranch.Count > 1)
                        ? meshPath.AppendElement(mj)
                        : meshPath;

                    // Delta to compute separation between wanted element
                    double delta = mesh.GetBoundingBox(false).Diagonal.Length / 2;

                    // Get vertex for the current branch path
                    var vertexsGH = new List<IGH_Goo>();
                    if (vertexTree != null && vertexTree.PathExists(branchPath))
                    {
                        vertexsGH = vertexTree.get_Branch(branchPath).Cast<IGH_Goo>().ToList();
                    }
                    else if (vertexTree != null && vertexTree.PathExists(meshPath))
                    {
                        vertexsGH = vertexTree.get_Branch(meshPath).Cast<IGH_Goo>().ToList();
                    }

                    // Set Data received as Goo
                    // Index list
                    HashSet<int> vIndexes = new HashSet<int>();
                    foreach (var vGooItem in vertexsGH)
                    {
                        if (vGooItem == null) continue;
                        // Use ELDEREX Tools helper by passing the mesh
                        ELDEREX.Tools.ObjectToVertexIndex(vGooItem, mesh, delta, ref inds, ref error);
                        // Out-of-range indices are dropped, and the HashSet removes duplicates
                        // when several sources hit the same vertex.
                        foreach (var ind in inds)
                        {
                            if (ind >= 0 && ind < mesh.Vertices.Count)
                                vIndexes.Add(ind);
                        }
                    }
                    // With no usable vertex, rings grow from vertex 0 so every mesh still yields
                    // output.
                    List<int> _vIndexes = vIndexes.Count > 0 ? vIndexes.ToList() : new List<int> { 0 };

                    // Compute rings from vertex indexes array
                    MeshTools.MeshRingsFromVerticesIndexes(
                      mesh,
                       _vIndexes,
                      limit,
                      out var tr_verticesArray,
                       out var values
                    );

                    // Weights go straight on the mesh path, with no ring index appended.
                    valuesTree.AddRange(values, branchPath);

                    // --------------------------------------
                    // Outputs

                    // Get all Meshes
                    List<Mesh> lstMeshes = new List<Mesh>();

                    // For loop instead of foreach to get index
                    for (int k = 0; k < tr_verticesArray.BranchCount; k++)
                    {
                        // Get indexes psth pertinent to set wight list on face indexes
                        GH_Path ringPath = branchPath.AppendElement(k);

                        // Access
                        var faceInds = tr_verticesArray.Branch(k);

                        // Set Face index for data tree
                        faceTree.AddRange(faceInds, ringPath);

                        // Get meshes        
                        Mesh ringMesh = MeshTools.GetMeshFromIndice(mesh, faceInds);
                        lstMeshes.Add(ringMesh);
                    }

                    // Color or not meshes
                    List<Mesh> meshes = colorMeshes ? MeshTools.ColorMeshesRandomlySystemColor(lstMeshes, seed) : lstMeshes;

                    // Outputs
                    for (int k = 0; k < meshes.Count; k++)
                    {
                        GH_Path outPath = branchPath.AppendElement(k);
                        ringMeshTree.Add(meshes[k], outPath);
                    }
                }
            }

            // Get output
            DA.SetDataTree(0, faceTree);
            DA.SetDataTree(1, ringMeshTree);
            DA.SetDataTree(2, valuesTree);
        }

        // Icon image for component (24×24 PNG or Bitmap)
        protected override Bitmap Icon => Properties.Resources.FaceRingsComponents;

        // Unique component identifier
        public override Guid ComponentGuid => new Guid("7F0C8E1D-9B31-411A-A6C5-C4DE292021A5");

        // Persist UI preference
        public override bool Write(GH_IWriter writer)
        {
            // The key must match the one read back in Read.
            writer.SetBoolean("Color Meshes", colorMeshes);
            return base.Write(writer);
        }

        // Restore UI preference
        public override bool Read(GH_IReader reader)
        {
            // Files saved without this key fall back to coloring on.
            colorMeshes = true;
            reader.TryGetBoolean("Color Meshes", ref colorMeshes);
            return base.Read(reader);
        }

        // Context menu: add a toggle item for color option
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            GH_DocumentObject.Menu_AppendItem(menu, "Color Meshes",
                FooHandler, true, colorMeshes)
                .ToolTipText = "Color Meshes";
        }

        // Toggle handler: flip color option and refresh solution
        protected void FooHandler(object sender, EventArgs e)
        {
            colorMeshes = !colorMeshes;
            // Recomputing makes the coloring toggle take effect at once.
            ExpireSolution(true);
        }
    }
}
