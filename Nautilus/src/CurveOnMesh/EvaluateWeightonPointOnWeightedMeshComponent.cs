/*
 * Grasshopper component that interpolates per-vertex mesh weights at arbitrary points.
 * SolveInstance triangulates a copy of the mesh and, for each branch of the point tree, finds each
 * point's closest mesh point within the bounding box diagonal. It then blends the three corner
 * weights of that triangle with the point's barycentric parameters. Points with no mesh point in
 * range get NaN. The points of a branch are evaluated in parallel into a preallocated array, and
 * each result branch is written under the same path as its input branch.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;

using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using System.Threading.Tasks;
using ELDEREX;
using System.Linq;

namespace Nautilus.CurveOnMesh
{
    public class EvaluateWeightonPointOnWeightedMeshComponent : GH_Component
    {
        public EvaluateWeightonPointOnWeightedMeshComponent()
          : base("Evaluate Weight on Mesh", "WeightEval",
            "Given a weighted mesh, evaluate the weight for arbitrary list of 3D points, if points are too far, more than the bounding box diagonal length, weight is NaN",
            "Nautilus", "MeshCalc")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.quarternary ;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);
            pManager.AddNumberParameter("Weights", "Wv", "Weight at each vertex of the mesh", GH_ParamAccess.list);
            pManager.AddPointParameter("Points", "P", "Points not far from the mesh", GH_ParamAccess.tree);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Weights", "Wp", "Weight for each point", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh  mesh = null;
            if (!DA.GetData(0, ref mesh))
            { return; }

            // Converting to triangles means every face has three vertices, so the barycentric sum
            // below only needs corners A, B and C. The conversion is done on a copy of the input
            // mesh.
            mesh = mesh.DuplicateMesh();
            mesh.Faces.ConvertQuadsToTriangles();

            List<double> lst_weightsOnVertexes = new List<double>();
            // Indexed by mesh vertex: each triangle corner index below reads this list directly,
            // so it needs at least as many values as the mesh has vertices.
            if (!DA.GetDataList(1, lst_weightsOnVertexes))
            { return; }

            GH_Structure<GH_Point> structurePts = new GH_Structure<GH_Point>();
            if (!DA.GetDataTree(2, out structurePts))
            { return; }

            //**************
            // TRAITMENT
            //**************

            DataTree<Point3d> dtPoints = GrasshopperTools.GH_Structure_Point_to_DataTree(structurePts);

            // The bounding box diagonal is the search limit for ClosestMeshPoint; a point farther
            // than this from the mesh gets no MeshPoint, and its weight stays NaN.
            var bb = mesh.GetBoundingBox(false);
            double dMax = bb.Diagonal.Length;

            DataTree<double> out_weightOnPoint = new DataTree<double>();
            // Set to true, so the Parallel.For branch runs; the else loop computes identical
            // values one point at a time.
            bool parallel = true;

            for (int ib = 0; ib < dtPoints.BranchCount ; ib++)
            {
                List<Point3d> lst_points = dtPoints.Branch(ib);

                // Now Threaded !
                // pas de ref /out pour parallel, et indices pour les eval, pour vitesse parallel, attention aux acces://nav.docs.microsoft.com/fr-fr/dotnet/standard/threading/potential-pitfalls-in-data-and-task-parallelism
                // et pour les tableaux, IList<> pour les protection des exceptions: https://nav.docs.microsoft.com/fr-fr/dotnet/api/system.threading.tasks.parallel.foreach?redirectedfrom=MSDN&view=netframework-4.7.2#System_Threading_Tasks_Parallel_ForEach__1_System_Collections_Generic_IEnumerable___0__System_Action___0__
                // pas threader si pas assez de calcul
                double[] lst_weightsOnPoints = new double[lst_points.Count];

                if (parallel)
                {
                    // Each iteration writes only its own slot i of the array and only reads the
                    // mesh and the weight list, so threads need no locking, and results keep the
                    // input order whatever the scheduling.
                    Parallel.For(0, lst_points.Count, (i) =>
                        {
                            Point3d ppt = lst_points[i];

                            MeshPoint mp = mesh.ClosestMeshPoint(ppt, dMax);

                            // A null MeshPoint, meaning nothing lies within dMax, becomes face
                            // index -1, which skips the interpolation and leaves NaN.
                            int indexFace = mp != null ? mp.FaceIndex : -1;
                            double weight = double.NaN;

                            if (indexFace >= 0)
                            {
                                // Barycentric interpolation over the triangle corners: with T =
                                // (0.2, 0.3, 0.5) and corner weights 1, 0 and 2, the result is 0.2
                                // + 0 + 1.0 = 1.2.
                                weight = mp.T[0] * lst_weightsOnVertexes[mesh.Faces[indexFace].A] +
                                         mp.T[1] * lst_weightsOnVertexes[mesh.Faces[indexFace].B] +
                                         mp.T[2] * lst_weightsOnVertexes[mesh.Faces[indexFace].C];
                            }
                            lst_weightsOnPoints[i] = weight;
                        }
                    );
                }
                else
                {
                    for (int ip = 0; ip < lst_points.Count; ip++)
                    {
                        Point3d ppt = lst_points[ip];

                        MeshPoint mp = mesh.ClosestMeshPoint(ppt, dMax);

                        int indexFace = mp != null ? mp.FaceIndex : -1;
                        double weight = double.NaN;

                        if (indexFace >= 0)
                        {
                            weight = mp.T[0] * lst_weightsOnVertexes[mesh.Faces[indexFace].A] +
                                     mp.T[1] * lst_weightsOnVertexes[mesh.Faces[indexFace].B] +
                                     mp.T[2] * lst_weightsOnVertexes[mesh.Faces[indexFace].C];
                        }
                        lst_weightsOnPoints[ip] = weight;
                    }
                }

                // Each output branch reuses the input branch path and holds one value per input
                // point, in the same order, NaN included.
                out_weightOnPoint.AddRange(lst_weightsOnPoints, dtPoints.Path(ib));
            }

            DA.SetDataTree(0, out_weightOnPoint);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.WeightEvaluationOnWeightedMesh;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("D43F2FFE-DF33-48AC-A5F3-A470C0358637"); }
        }
    }
}
