/*
 * For every mesh in an input tree, outputs each naked border as an ordered loop of vertex points,
 * the matching mesh vertex indices, and a naked flag for every mesh vertex. The loops come from
 * ListOfNakedVertexOnMeshConsistantOrientation. Points are read in loop order, so points and
 * indices pair up item for item. Border j of a mesh at input path {p} goes to {p;j}, and that
 * mesh's flag array goes to {p}.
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
    public class MeshNakedVerticesComponent : GH_Component
    {
        public MeshNakedVerticesComponent() : base("Mesh Naked Vertices", "NakedVertices", "Output the naked vertices of a mesh, they are ordered and oriented like the faces, so if mesh is unified directions must be consistant", "Nautilus", "Mesh")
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
            pManager.AddPointParameter("Points", "P", "Naked points, ordered points along a border", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("Indexes", "Iv", "Indexes of vertexes as tree, one branch for each border", GH_ParamAccess.tree);
            pManager.AddBooleanParameter("IsNaked", "N", "A boolean for each vertex of the mesh, true if naked", GH_ParamAccess.tree);
        }





        // Main Execution Run
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // GetDataTree assigns its out parameter, so the structure created here is replaced by
            // the input data.
            GH_Structure<GH_Mesh> meshesTreeInput = new GH_Structure<GH_Mesh>();
            if (!DA.GetDataTree(0, out meshesTreeInput))
                return;

            DataTree<Mesh> meshesTree = GrasshopperTools.GH_Structure_Mesh_to_DataTree(meshesTreeInput);

            DataTree<Point3d> ListnakedEdgesForAllMeshes = new DataTree<Point3d>();
            DataTree<int> nakedIndexesForAllMeshes = new DataTree<int>();
            DataTree<bool> nakedBoolForAllMeshes = new DataTree<bool>();

            for (int i = 0; i < meshesTree.BranchCount; i++)
            {
                GH_Path path = meshesTree.Path(i); //branch of the tree
                foreach (Mesh mesh in meshesTree.Branch(i)) //branch of the tree
                {
                    List<List<int>> listNakedIndexOrdered = mesh.ListOfNakedVertexOnMeshConsistantOrientation();//ordered in a way naked border will create a good suface fit seammlessly with the initial mesh


                    // Sized to the mesh vertex count, not the topology vertex count, because the
                    // loops hold mesh vertex indices.
                    bool[] boolNakedVertex = new bool[mesh.Vertices.Count];
                    List<List<Point3d>> ListNakeVertices = new List<List<Point3d>>();
                    foreach (List<int> L in listNakedIndexOrdered)
                    {
                        List<Point3d> ListNakeVerticesSub = new List<Point3d>();
                        // The order of the loop is kept, so consecutive points follow the border
                        // in the orientation the helper returns.
                        foreach (int ind in L)
                        {
                            boolNakedVertex[ind] = true;
                            ListNakeVerticesSub.Add(mesh.Vertices[ind]);
                        }
                        ListNakeVertices.Add(ListNakeVerticesSub);
                    }

                    for (int j = 0; j < listNakedIndexOrdered.Count; j++)
                    {
                        // Each border gets its own sub-branch under the mesh's path. Points and
                        // indices of one border share it.
                        GH_Path subPath = path.AppendElement(j); //branch of the tree
                        ListnakedEdgesForAllMeshes.AddRange(ListNakeVertices[j], subPath);
                        nakedIndexesForAllMeshes.AddRange(listNakedIndexOrdered[j], subPath);
                    }
                    // A mesh without borders adds no flag branch. A closed mesh therefore
                    // contributes nothing to any output.
                    if (listNakedIndexOrdered.Count > 0)
                        nakedBoolForAllMeshes.AddRange(boolNakedVertex, path);
                }

            }
            DA.SetDataTree(0, ListnakedEdgesForAllMeshes);
            DA.SetDataTree(1, nakedIndexesForAllMeshes);
            DA.SetDataTree(2, nakedBoolForAllMeshes);

        }



        // Icon
        protected override Bitmap Icon
        {
            get
            {

                return Resources.MeshNakedVerticesComponent;
            }
        }

        // GUID
        public override Guid ComponentGuid
        {
            get { return new Guid("BC135CDE-82B2-4D98-BF82-86A8D9E2984F"); }
        }
    }
}
