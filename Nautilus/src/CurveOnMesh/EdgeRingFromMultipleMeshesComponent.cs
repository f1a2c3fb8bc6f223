using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using ELDEREX;

namespace Nautilus.CurveOnMesh
{
    // Custom Grasshopper component which selects mesh edge rings for a tree of meshes
    public class EdgeRingFromMultipleMeshesComponent : GH_Component
    {
        // Constructor: register component name, shortcut, category, and location
        public EdgeRingFromMultipleMeshesComponent()
          : base("Edges Ring From Multiple Meshes", "EdgesRingTree",
              "Selects rings of mesh edges for a DataTree of meshes and edge indices.",
                "Nautilus", "CurveOnMesh")
        { }

        // Exposure: where component appears in the toolbar UI
        public override GH_Exposure Exposure => GH_Exposure.senary;

        // Register input parameters: Meshes, Edge Index, Reverse and Number
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Mesh input sink accepts a tree of meshes
            pManager.AddMeshParameter("Meshes", "M", "DataTree of Meshes", GH_ParamAccess.tree);

            // Edge index input captures a tree of integers
            pManager.AddIntegerParameter("EdgeIndex", "Ie", "DataTree of Edge Indexes", GH_ParamAccess.tree);
            // Edge indices may be left unwired; each mesh then falls back to edge 0 further down.
            pManager[1].Optional = true;

            // Only the first boolean of the matched branch is read, so a single value or a
            // per-mesh branch both work.
            pManager.AddBooleanParameter("Reverse", "R", "DataTree or single value for Reverse", GH_ParamAccess.tree);
            pManager[2].Optional = true;

            // When unwired, each mesh keeps the default cap of 10000 segments.
            pManager.AddIntegerParameter("Number", "N", "Maximum number of segments", GH_ParamAccess.tree);
            pManager[3].Optional = true;
}

        // Register output parameters: Edges and Edge Indexes
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Edges is captures a list of Lines
            pManager.AddLineParameter("Edges", "E", "DataTree of Edges as lines", GH_ParamAccess.tree);

            // Edges Index captures a list of integers
            pManager.AddIntegerParameter("Edge Indexes", "Ie", "DataTree of Edge Indexes", GH_ParamAccess.tree);
        }

        // Main logic: solve for edges and edge indexes
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Retrieve the input mesh
            if (!DA.GetDataTree(0, out GH_Structure<GH_Mesh> ghMesh)) return;

            // Optional inputs: a failed read leaves the structure null, which every lookup below
            // checks before use.
            DA.GetDataTree(1, out GH_Structure<GH_Integer> ghEdgeIndice);
            DA.GetDataTree(2, out GH_Structure<GH_Boolean> ghReverse);
            DA.GetDataTree(3, out GH_Structure<GH_Integer> ghNumber);

            var lineTree = new DataTree<Line>();
            var idxTree = new DataTree<int>();

            // Iterate through all branches
            for (int k = 0; k < ghMesh.Paths.Count; k++)
            {
                GH_Path p = ghMesh.Paths[k];
                var branchMeshes = ghMesh.Branches[k];

                for (int i = 0; i < branchMeshes.Count; i++)
                {
                    var mesh = branchMeshes[i]?.Value;
                    if (mesh == null)
                    {
                        continue;
                    }

                    // A single mesh in a single branch keeps its own path; otherwise the mesh
                    // index is appended so each mesh gets a distinct branch. Inputs are matched
                    // against this path first, then the plain branch path.
                    GH_Path branchPath = (ghMesh.Branches.Count > 1 || branchMeshes.Count > 1)
                        ? p.AppendElement(i)
                        : p;

                    // Get edge indices for the current branch path
                    var edgeIndices = new List<int>();
                    // Lookup order is the per-mesh path, then the shared branch path, else
                    // nothing, so one branch of indices can serve every mesh in that branch.
                    var chosenPath = ghEdgeIndice != null && ghEdgeIndice.PathExists(branchPath)
                        ? branchPath
                        : (ghEdgeIndice != null && ghEdgeIndice.PathExists(p) ? p : null);

                    if (chosenPath != null)
                    {
                        edgeIndices = ghEdgeIndice.get_Branch(chosenPath)
                            .Cast<GH_Integer>()
                            .Where(x => x != null)
                            .Select(x => x.Value)
                            .ToList();
                    }

                    // An empty or unmatched branch still yields one ring, seeded from edge 0.
                    if (edgeIndices.Count == 0)
                    {
                        // fallback to index 0
                        edgeIndices.Add(0);
                    }

                    // Get reverse from data tree
                    bool reverse = true;
                    var chosenPathReverse = ghReverse != null && ghReverse.PathExists(branchPath)
                        ? branchPath
                        : (ghReverse != null && ghReverse.PathExists(p) ? p : null);
                    if (chosenPathReverse != null)
                    {
                        var boolList = ghReverse.get_Branch(chosenPathReverse);
                        // Later items in the branch are ignored; only one reverse flag applies per
                        // mesh.
                        if (boolList.Count > 0 && boolList[0] is GH_Boolean ghBool)
                        {
                            reverse = ghBool.Value;
                        }
                    }

                    // Default cap when no Number value is found for this mesh.
                    int numberSegments = 10000;
                    var chosenPathNumber = ghNumber != null && ghNumber.PathExists(branchPath)
                        ? branchPath
                        : (ghNumber != null && ghNumber.PathExists(p) ? p : null);
                    if (chosenPathNumber != null)
                    {
                        var intList = ghNumber.get_Branch(chosenPathNumber);
                        if (intList.Count > 0 && intList[0] is GH_Integer ghInt)
                        {
                            numberSegments = ghInt.Value;
                        }
                    }

                    // Compute for each edge index this mesh branch
                    for (int e = 0; e < edgeIndices.Count; e++)
                    {
                        int edgeIdx = edgeIndices[e];

                        // Use existing MeshTools function which works on quads/triangles
                        var result = MeshTools.EdgeRingFaceLoopOnQuads(mesh, edgeIdx, numberSegments, reverse);
                        // Null-conditional access lets a null result skip both outputs instead of
                        // throwing.
                        var edges = result?.Item1;
                        var faceInds = result?.Item2;

                        // choose output path: if multiple edge indices provide an extra branch element
                        GH_Path outPath = edgeIndices.Count > 1 ? branchPath.AppendElement(e) : branchPath;

                        // Item1 and Item2 are added separately, so one of the two outputs may get
                        // a branch the other lacks.
                        if (edges != null)
                        {
                            lineTree.AddRange(edges, outPath);
                        }

                        if (faceInds != null)
                        {
                            idxTree.AddRange(faceInds, outPath);
                        }
                    }
                }
            }

            DA.SetDataTree(0, lineTree);
            DA.SetDataTree(1, idxTree);
        }

        // Icon image for component on ribbon (24×24 PNG or Bitmap)
        protected override System.Drawing.Bitmap Icon => Properties.Resources.EdgeRingComponent;

        // Unique component identifier
        public override Guid ComponentGuid => new Guid("4CCE747C-E176-4E9A-B7D6-D138318214D6");
    }
}
