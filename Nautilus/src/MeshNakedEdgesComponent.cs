/*
 * For every mesh in an input tree, lists each naked border as an ordered loop of lines, the
 * topology edge indices of those lines, and a naked flag for every topology edge. Border loops
 * come from ListOfNakedVertexOnMeshConsistantOrientation as ordered vertex indices. Each vertex is
 * paired with the next one to form an edge, and the last is paired back to the first. Border j of
 * a mesh at input path {p} is written to {p;j}, while that mesh's flag array goes to {p}.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using ELDEREX;
using Rhino.Geometry;

using Nautilus.Properties;

namespace Nautilus
{
    public class MeshNakedEdgesComponent : GH_Component
    {
        public MeshNakedEdgesComponent() : base("Mesh Naked Edges", "NakedEdges", "Output the naked edges of a mesh, they are ordered and oriented like the faces, so if mesh is unified directions must be consistant", "Nautilus", "Mesh")
        {
        }

        // Exposure
        public override GH_Exposure Exposure { get { return GH_Exposure.secondary; } }

        // Input Parameters
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.tree);
        }

        // Output Parameters
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddLineParameter("Edges", "E", "Naked edges, ordered edges along a border", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("Indexes", "Ie", "Indexes of edges as tree, one branch for each border", GH_ParamAccess.tree);
            pManager.AddBooleanParameter("IsNaked", "Be", "A boolean for each edge of the mesh, true if naked", GH_ParamAccess.tree);
        }




        // Main Execution Run
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<GH_Mesh> meshesTreeInput;
            if (!DA.GetDataTree(0, out meshesTreeInput))
                return;

            DataTree<Mesh> meshesTree = GrasshopperTools.GH_Structure_Mesh_to_DataTree(meshesTreeInput);

            DataTree<Line> nakedEdgesForAllMeshes = new DataTree<Line>();
            DataTree<int> nakedIndexesForAllMeshes = new DataTree<int>();
            DataTree<bool> nakedBoolForAllMeshes = new DataTree<bool>();

            for (int i = 0; i < meshesTree.BranchCount; i++)
            {
                GH_Path path = meshesTree.Path(i); //branch of the tree
                foreach (Mesh mesh in meshesTree.Branch(i)) //branch of the tree
                {
                    // Each inner list is one border, given as mesh vertex indices in loop order.
                    List<List<int>> listNakedIndexOrdered = mesh.ListOfNakedVertexOnMeshConsistantOrientation();//ordered in a way naked border will create a good suface fit seammlessly with the initial mesh

                    List<List<int>> listNakedEdgesIndexOrdered = new List<List<int>>();//ordered in a way naked border will create a good suface fit seammlessly with the initial mesh
                    // Sized to the topology edge count because the flags are indexed by edge
                    // indices from TopologyEdges.GetEdgeIndex.
                    bool[] boolNakedEdge = new bool[mesh.TopologyEdges.Count];

                    //create edges and get index
                    List<List<Line>> nakedEdges = new List<List<Line>>();
                    foreach (List<int> L in listNakedIndexOrdered)
                    {
                        List<int> edgeIndexes = new List<int>();//to get naked edge of the mesh

                        List<Line> naekedEdgesSub = new List<Line>();
                        for (int i2 = 0; i2 < L.Count; i2++)
                        {
                            int i3 = L[i2];
                            // The modulo wraps the last vertex back to the first, closing the
                            // loop. For example, the loop [4, 7, 9] gives edges 4-7, 7-9 and 9-4.
                            int i4 = L[(i2 + 1) % L.Count];
                            naekedEdgesSub.Add(new Line(mesh.Vertices[i3], mesh.Vertices[i4]));

                            // GetEdgeIndex works on topology vertices, so each mesh vertex index
                            // is converted first. On an unwelded mesh, several mesh vertices can
                            // share one topology vertex.
                            int iEdge = mesh.TopologyEdges.GetEdgeIndex(mesh.TopologyVertices.TopologyVertexIndex(i3),
                                                             mesh.TopologyVertices.TopologyVertexIndex(i4));
                            edgeIndexes.Add(iEdge);
                            boolNakedEdge[iEdge] = true;
                        }
                        nakedEdges.Add(naekedEdgesSub);
                        listNakedEdgesIndexOrdered.Add(edgeIndexes);
                    }

                    for (int j = 0; j < listNakedEdgesIndexOrdered.Count; j++)
                    {
                        // Appending j gives each border its own sub-branch. Lines and indices
                        // share that path, so item k of one output matches item k of the other.
                        GH_Path subPath = path.AppendElement(j); //branch of the tree
                        nakedEdgesForAllMeshes.AddRange(nakedEdges[j], subPath);
                        nakedIndexesForAllMeshes.AddRange(listNakedEdgesIndexOrdered[j], subPath);
                    }
                    // A mesh without borders adds no flag branch. A closed mesh therefore
                    // contributes nothing to any of the three outputs.
                    if (listNakedEdgesIndexOrdered.Count > 0)
                        nakedBoolForAllMeshes.AddRange(boolNakedEdge, path);
                }

            }
            DA.SetDataTree(0, nakedEdgesForAllMeshes);
            DA.SetDataTree(1, nakedIndexesForAllMeshes);
            DA.SetDataTree(2, nakedBoolForAllMeshes);




        }



        // Icon
        protected override Bitmap Icon
        {
            get
            {

                return Resources.MeshNakedEdgesComponent;

            }
        }

        // GUID
        public override Guid ComponentGuid
        {
            get { return new Guid("B0DFEC17-8489-476F-A71B-1D551DF72DD5"); }
        }
    }
}
