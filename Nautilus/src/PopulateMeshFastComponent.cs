using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using ELDEREX;
using Rhino.Geometry;
using System;

namespace Nautilus
{
    /// <summary>
    /// Component mesh Population.
    /// </summary>
    public class PopulateMeshFastComponent : GH_Component
    {

        /// <summary>
        /// Public Constructor
        /// </summary>
        public PopulateMeshFastComponent()
          : base("Populate Mesh Randomly", "FastPopRnd",
              "Populate a mesh randomly with points",
              "Nautilus", "Populate")
        { }

        /// <summary>
        /// Adds the ability to hide a component on the canvas
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh to populate", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Number of Points", "N", "Number of points on the mesh, if number is less that 5 * the number of face algorithm change", GH_ParamAccess.item, 1000);
            pManager.AddIntegerParameter("Seed", "S", "Seed", GH_ParamAccess.item, 1);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "P", "Points in the box", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh mesh = null;

            // Without a mesh no points are produced.
            if (!DA.GetData(0, ref mesh)) { return; }
            int nPoints = 1000;
            DA.GetData(1, ref nPoints);
            int nSeed = 1;
            DA.GetData(2, ref nSeed);
            // Below five points per face the exact method is used, otherwise the fast one; with
            // 200 faces, 999 points go exact and 1000 go fast.
            if (nPoints < mesh.Faces.Count * 5)
            { DA.SetDataList(0, MeshTools.MeshPopulateExact(mesh, nPoints, nSeed)); }
            else
            { DA.SetDataList(0, MeshTools.MeshPopulateFast(mesh, nPoints, nSeed)); }



        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.PopulateMeshComponent;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("2F33A012-8629-4A6E-8556-BC6B6417D27B");
    }

}
