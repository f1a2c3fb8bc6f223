/*
 * Grasshopper component that rebuilds a mesh patch without its inner vertices by fitting a surface
 * to it. SolveInstance needs both the patch and the main mesh that contains it.
 * SurfaceFromMeshBuilder fits a NURBS surface from the two meshes using a distance multiplier and
 * an iteration count. SurfaceProjectedRemesher then remeshes the patch against that surface, and
 * MeshTools.OrientMesh aligns the result with the main mesh. The mesh and the hidden surface are
 * then output.
 */
using System;

using System.Drawing;

using Grasshopper.Kernel;

using Rhino.Geometry;
// <Custom using>
using ELDEREX;
// </Custom using>
namespace Nautilus
{
    public class MeshSuppresInerPointsComponent2 : GH_Component
    {
        public MeshSuppresInerPointsComponent2()
          : base("Mesh Suppress Inner Points 3", "MSIP 3", "Suppress all inner points of a mesh using a surface reconstruction", "Nautilus", "Mesh")
        {
        }

        public override GH_Exposure Exposure
        {
            get
            {
                if (ELDEREX.SingletonLicence.Instance.GetLicenceLevel() < 1) return GH_Exposure.hidden;
                return GH_Exposure.septenary;
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh that will have its inner points removed", GH_ParamAccess.item);
            pManager.AddMeshParameter("Main Mesh", "MBig", "Main Mesh that contains the mesh to flatten", GH_ParamAccess.item);
            pManager.AddNumberParameter("Distance", "Dis", "Distance multiplier used to extend surface", GH_ParamAccess.item, 1.15);
            pManager.AddIntegerParameter("Iterations", "Itt", "Number of iterations to best fit surface", GH_ParamAccess.item, 10);
            pManager.AddNumberParameter("Tolerance", "Tol", "Tolerance parameter", GH_ParamAccess.item, 0.01);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "Mf", "Mesh without inner points", GH_ParamAccess.item);
            pManager.AddSurfaceParameter("Surface", "S", "Surface used for reconstruction", GH_ParamAccess.item);
            pManager.HideParameter(1);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Rhino.Geometry.Mesh meshToProcess = null;
            Rhino.Geometry.Mesh originalMesh = null;
            double distanceMultiplier = 1.15;
            int iterations = 10;
            double considerInner = 0.01;

            // If either mesh is missing or null, the solve ends with no outputs set.
            if (!DA.GetData<Rhino.Geometry.Mesh>(0, ref meshToProcess) || meshToProcess == null)
                return;
            if (!DA.GetData<Rhino.Geometry.Mesh>(1, ref originalMesh) || originalMesh == null)
                return;
            // Distance and iteration values are read without range checks; their locals keep 1.15
            // and 10 if reading fails.
            DA.GetData(2, ref distanceMultiplier);
            DA.GetData(3, ref iterations);
            DA.GetData(4, ref considerInner);

            Rhino.Geometry.NurbsSurface resultSurface = SurfaceFromMeshBuilder.CreateOptimizedSurfaceFromMeshes(meshToProcess, originalMesh, distanceMultiplier, iterations);
            // When fitting fails, only a warning is raised and both outputs stay empty.
            if (resultSurface == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Could not generate optimized surface.");
                return;
            }

            Mesh newMesh = SurfaceProjectedRemesher.RemeshWithoutInnerPoints(meshToProcess, resultSurface);
            // newMesh is passed by ref, so OrientMesh can replace the instance; the main mesh is
            // the reference and 5 is passed as a fixed argument.
            MeshTools.OrientMesh(originalMesh, ref newMesh, 5);
      

            // Falls back to the unmodified input patch if newMesh is null after orientation.
            DA.SetData(0, newMesh == null ? meshToProcess : newMesh); // Handle potential null newMesh
            DA.SetData(1, resultSurface);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.meshSuppressInnerPoints;

        public override Guid ComponentGuid => new Guid("3CCAD757-701A-49BC-AB9B-81EC9FEA1FF8");
    }
}
