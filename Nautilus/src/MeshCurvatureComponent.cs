/*
 * Estimates mean, Gaussian and the two principal curvatures, with their directions, at each mesh
 * point by delegating to MeshCurvatureRadius. Neighbors are gathered within a radius or as a
 * minimum count. SolveInstance validates and caps the radius, then publishes the seven per-point
 * lists the helper returns, in output order.
 */
using System;
using System.Linq;
using Grasshopper.Kernel;
using ELDEREX;
using Rhino.Geometry;

namespace Nautilus
{
    public class MeshCurvatureComponent : GH_Component
    {
        public MeshCurvatureComponent()
            : base("Mesh Curvature Radius",
                "CurvatureEdge",
                "Evaluate  the Mean, Gaussian, Kappa1, Kappa2 curvature on each point of a mesh using a radius, if radius is too low, near vertexes will be choosen, Grok references, https://discourse.mcneel.com/t/rhinocommon-surface-curvature-calculation/5658, https://developer.rhino3d.com/en/samples/rhinocommon/calculate-surface-curvature/, https://discourse.mcneel.com/t/extracting-curvature-radius-values-of-surface-from-curvature-analysis-tool/118257/3",
                "Nautilus",
                "xTest")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);

            pManager.AddNumberParameter("Radius", "Radius",
                "Radius used to get points around the vertex, if option is activated (less than 10 times the length of bounding box diagonal)",
                GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter("nPoints", "NPoints", "Minimum number of points to calculate curvature >6",
                GH_ParamAccess.item, 7);
            pManager.AddBooleanParameter("UseRadius", "UseRadius",
                "if true use radius to find points, if false use the number of points, points number is always > 6",
                GH_ParamAccess.item, true);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Neigbor", "nN", "Number of neigbours", GH_ParamAccess.list);
            pManager.AddNumberParameter("Mean", "Mean", "Mean curvature", GH_ParamAccess.list);
            pManager.AddNumberParameter("Gaussian", "Gaussian", "Gaussian", GH_ParamAccess.list);
            pManager.AddNumberParameter("K1", "K1", "K1", GH_ParamAccess.list);
            pManager.AddNumberParameter("K2", "K2", "K2", GH_ParamAccess.list);

            pManager.AddVectorParameter("dir1", "dir1", "dir1", GH_ParamAccess.list);
            pManager.AddVectorParameter("dir2", "dir2", "dir2", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh mesh = null;
            if (!DA.GetData(0, ref mesh)) return;

            double radius = 1;
            DA.GetData(1, ref radius);
            // A zero or negative radius stops the solve with no outputs, even when the count mode
            // is chosen.
            if (radius <= 0) return;

            // The local 6 is overwritten by DA.GetData, which yields the registered default 7 when
            // nothing is connected.
            int nPoints = 6;
            DA.GetData(2, ref nPoints);

            bool useRadius = false;
            DA.GetData(3, ref useRadius);

            // The radius is capped only in radius mode, since count mode ignores it.
            if (useRadius)
            {
                double diagonal = mesh.GetBoundingBox(false).Diagonal.Length;
                // Cap is a tenth of the bounding-box diagonal. For a diagonal of 50, a radius of 8
                // exceeds 5, so it becomes 5 and a warning reports both values.
                if (radius > (diagonal / 10))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        "Radius is surely too large and has been set to 1/10 of diagonal length Radius=" + (diagonal / 10).ToString()
                        + " instead of =" + radius.ToString());
                    radius = (diagonal / 10);
                }
            }

            // The radius, the point count and the mode flag are all forwarded; which neighbor rule
            // applies is decided inside MeshCurvatureRadius.
            var meshCurv = new MeshCurvatureRadius(mesh, radius, nPoints, useRadius);

            // Outputs follow the registration order: neighbor counts, mean, Gaussian, K1, K2, then
            // the two direction lists.
            DA.SetDataList(0, meshCurv.GetNeighborCount());
            DA.SetDataList(1, meshCurv.GetMeanCurvature());
            DA.SetDataList(2, meshCurv.GetGaussianCurvature());
            DA.SetDataList(3, meshCurv.GetKappa1Curvature());
            DA.SetDataList(4, meshCurv.GetKappa2Curvature());

            DA.SetDataList(5, meshCurv.GetDir1());
            DA.SetDataList(6, meshCurv.GetDir2());
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("09EE52D3-6AA5-47FB-9DD2-E69BB45E8D21");
        
    }
}
