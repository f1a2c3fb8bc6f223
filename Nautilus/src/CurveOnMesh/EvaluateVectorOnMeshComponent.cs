using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using System.Drawing;
using ELDEREX;

namespace Nautilus.CurveOnMesh
{
    // Custom Grasshopper component for evaluating vectors on a 3D mesh
    public class EvaluateVectorOnMeshComponent : GH_Component
    {
        // Constructor: register name, nickname, category, and tab
        public EvaluateVectorOnMeshComponent()
          : base("Evaluate Vector on Mesh", "VectorEval",
              "Given a mesh with vectors on points, evaluate the vector for arbitrary list of 3D points, if points are too far, more than the bounding box diagonal length, weight is NaN",
                "Nautilus", "CurveOnMesh")
        {
        }
        // Exposure: determines where the component appears (toolbar panel)
        public override GH_Exposure Exposure => GH_Exposure.septenary;

        // Register input parameters: Mesh, Vectors, Points
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Mesh input: single mesh object
            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);

            // Vectors input: list of 3D vectors, one per mesh vertex
            pManager.AddVectorParameter("Vectors", "Vv", "Vector at each vertex of the mesh", GH_ParamAccess.list);

            // Points input: tree of 3D points to evaluate vectors at
            pManager.AddPointParameter("Points", "P", "Points not far from the mesh", GH_ParamAccess.tree);
        }

        // Register output parameters: vectors, normals and cross vectors on points
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Output: trees of vectors, one value per input point
            pManager.AddVectorParameter("Vectors", "Vp", "Vectors for each point", GH_ParamAccess.tree);
            pManager.AddVectorParameter("Normals", "Np", "Normals for each point", GH_ParamAccess.tree);
            pManager.AddVectorParameter("Cross", "Cp", "Cross Vector for each point", GH_ParamAccess.tree);

        }

        // Main logic: compute vectors for each point based on mesh and vertex vectors
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Retrieve input mesh
            Mesh mesh = null;
            // A copy of the mesh is triangulated before any lookup, so every face has three corners
            // and the barycentric weights T[0..2] cover the whole face.
            if (!DA.GetData(0, ref mesh)) return;

            // Convert mesh faces to triangles to ensure consistency
            mesh = mesh.DuplicateMesh();
            mesh.Faces.ConvertQuadsToTriangles();

            // Retrieve vectors, one per mesh vertex
            var lst_vectors = new List<Vector3d>();
            // Vectors are indexed by vertex index, so this list needs at least as many items as
            // the mesh has vertices, in vertex order.
            if (!DA.GetDataList(1, lst_vectors)) return;

            // Retrieve points to evaluate
            GH_Structure<GH_Point> ghPtTree = new GH_Structure<GH_Point>();
            if (!DA.GetDataTree(2, out ghPtTree)) return;
            var lst_tree = GrasshopperTools.GH_Structure_Point_to_DataTree(ghPtTree);

            // Compute mesh bounding box diagonal length for closest-point search
            BoundingBox meshbbox = mesh.GetBoundingBox(false);
            // Example: a 3 x 4 x 12 box gives a diagonal of 13, the largest search distance.
            double dMax = meshbbox.Diagonal.Length;

            // Instanciate the data trees
            DataTree<Vector3d> tree_weights = new DataTree<Vector3d>();
            DataTree<Vector3d> tree_normals = new DataTree<Vector3d>();
            DataTree<Vector3d> tree_cross = new DataTree<Vector3d>();

            // Flag selecting the parallel computation
            bool computeParallel = true;

            // loop on the tree
            for(int branchIndex=0; branchIndex<lst_tree.BranchCount; branchIndex++ )
            {
                // get path indice
                var lst_points = lst_tree.Branch(branchIndex);

                // Prepare output list
                Vector3d[] lst_weightsOnPoints = new Vector3d[lst_points.Count];
                Vector3d[] lst_normalsOnPoints = new Vector3d[lst_points.Count];
                Vector3d[] lst_crossOnPoints = new Vector3d[lst_points.Count];

                // Loop over each input point
                if (computeParallel)
                {
                    // Parallel version
                    Parallel.For(0, lst_points.Count, i =>
                    {
                        Point3d pt = lst_points[i];
                        // Points farther than the bounding box diagonal find no face, so FaceIndex
                        // is negative and the zero vectors are kept.
                        MeshPoint meshp = mesh.ClosestMeshPoint(pt, dMax);
                        int faceIndice = meshp != null ? meshp.FaceIndex : -1;
                        Vector3d vectorabp = Vector3d.Zero;
                        Vector3d normalAvg = Vector3d.Zero;
                        Vector3d crossAvg = Vector3d.Zero;
                        if (faceIndice >= 0)
                        {
                            // Linearly interpolate vectors at the three triangle vertices to get vector at closest point
                            vectorabp = meshp.T[0] * lst_vectors[mesh.Faces[faceIndice].A] +
                                        meshp.T[1] * lst_vectors[mesh.Faces[faceIndice].B] +
                                        meshp.T[2] * lst_vectors[mesh.Faces[faceIndice].C];
                            normalAvg = mesh.NormalAt(meshp);
                            // Cross product of the interpolated vector and the surface normal,
                            // which is perpendicular to both and lies in the tangent plane.
                            crossAvg = Vector3d.CrossProduct(vectorabp, normalAvg);
                        }

                        // Results are stored by index so output order matches input point order
                        // even when run in parallel.
                        lst_weightsOnPoints[i] = vectorabp;
                        lst_normalsOnPoints[i] = normalAvg;
                        lst_crossOnPoints[i] = crossAvg;
                    });
                }
                else
                {
                    // equivalent for loop
                    for (int j = 0; j < lst_points.Count; j++)
                    {
                        Point3d pt = lst_points[j];
                        MeshPoint meshp = mesh.ClosestMeshPoint(pt, dMax);
                        int faceIndice = meshp != null ? meshp.FaceIndex : -1;
                        Vector3d vectorabp = Vector3d.Zero;
                        Vector3d normalAvg = Vector3d.Zero;
                        Vector3d crossAvg = Vector3d.Zero;
                        if (faceIndice >= 0)
                        {
                            // Linearly interpolate vectors at the three triangle vertices to get vector at closest point
                            vectorabp = meshp.T[0] * lst_vectors[mesh.Faces[faceIndice].A] +
                                        meshp.T[1] * lst_vectors[mesh.Faces[faceIndice].B] +
                                        meshp.T[2] * lst_vectors[mesh.Faces[faceIndice].C];
                            normalAvg = mesh.NormalAt(meshp);
                            crossAvg = Vector3d.CrossProduct(vectorabp, normalAvg);
                        }

                        lst_weightsOnPoints[j] = vectorabp;
                        lst_normalsOnPoints[j] = normalAvg;
                        lst_crossOnPoints[j] = crossAvg;
                    }
                }

                // Output results into the data tree
                tree_weights.AddRange(lst_weightsOnPoints, lst_tree.Path(branchIndex));
                tree_normals.AddRange(lst_normalsOnPoints, lst_tree.Path(branchIndex));
                tree_cross.AddRange(lst_crossOnPoints, lst_tree.Path(branchIndex));
            }

            // Assign outputs to data trees
            DA.SetDataTree(0, tree_weights);
            DA.SetDataTree(1, tree_normals);
            DA.SetDataTree(2, tree_cross);
        }

        // Icon image for component on ribbon
        protected override System.Drawing.Bitmap Icon => Nautilus.Properties.Resources.VectorEvaluationOnWeightedMesh;

        // Unique component ID
        public override Guid ComponentGuid => new Guid("2B74D9B3-7E16-4835-84CF-AD2FD3C24223");
    }
}
