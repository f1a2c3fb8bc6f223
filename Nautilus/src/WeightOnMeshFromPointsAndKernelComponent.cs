using System;
using System.Collections.Generic;
using System.Linq;
using ELDEREX;
using System.Drawing;
using Nautilus.Properties;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

using Rhino.Geometry;


namespace Nautilus
{
    /// <summary>
    /// Spreads kernel weights from centre points onto the mesh vertices, either summing overlapping
    /// kernels or keeping the largest.
    /// </summary>
    public class WeightOnMeshFromPointsAndKernelComponent : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the WeightOnMeshFromPointsAndKernelComponent class.
        /// </summary>
        public WeightOnMeshFromPointsAndKernelComponent()
          : base("Kernel Weights", "WeightsOnMeshPoints",
              "Put a Weight on each vertex of mesh depending on points and radius of a Gaussian Kernel, weights are summed, maximum of weight per Kernel is 1, but with the summation of weights, weight per point could be higer than 1",
              "Nautilus", "MeshCalc")
        {
        }

        GH_Document GrasshopperDocument;

        IGH_Component Component;
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Use the pManager object to register your input parameters.
            // You can often supply default values when creating parameters.
            pManager.AddMeshParameter("Mesh", "mP", "Mesh just used for its points as a replacement of PointCloud (not in Rhino 7), so it could be an Invalid Mesh", GH_ParamAccess.item);
            pManager.AddPointParameter("Points", "P", "Positions of Kernel center", GH_ParamAccess.list);
            pManager.AddNumberParameter("Radius", "R", "Kernel radius for all the points or a list of value per point, 1 by default", GH_ParamAccess.list, new List<double> { 1 });
            pManager[2].Optional=true;
            // The kernel codes skip 3; the selected integer is passed to ELDEREX as it stands.
            pManager.AddIntegerParameter("Kernel", "K", "Kernel type : Gaussian=0, Square=1, Triangle=2, Circle=4", GH_ParamAccess.item, 0);
            pManager.AddBooleanParameter("Add or Max", "Add", "if true values will be added, if false, just maximum", GH_ParamAccess.item, true);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Use the pManager object to register your output parameters.
            // Output parameters do not have default values, but they too must have the correct access type.
            pManager.AddNumberParameter("Weights", "Wv", "Vector for each mesh edge", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh MeshPoints = null;

            if (!DA.GetData(0, ref MeshPoints)) return;

            List<Point3d> points = new List<Point3d>();

            // Without points there are no kernels, so nothing is output.
            if (!DA.GetDataList(1, points)) return;

            List<double> radius = new List<double>();
            DA.GetDataList(2, radius);
            // FillListRepeat pads the radii to one per point, with 1 as the fallback for an empty
            // list; pad behaviour on shorter lists comes from ELDEREX.
            radius = ELDEREX.Tools.FillListRepeat(radius, points.Count, 1);

            int kernel = 0;
            Component = this;
            GrasshopperDocument = OnPingDocument();
            int z = 3;
            // An unconnected Kernel input gets a selector list placed in the document; input 4
            // gets a toggle the same way.
            if (Component.Params.Input[z].SourceCount == 0)
            {
                InputTools.SelectKernelType(ref Component, ref GrasshopperDocument, z, 11);
            }
            DA.GetData(z, ref kernel);

            bool addOrMax = true;
            z = 4;

            if (Component.Params.Input[z].SourceCount == 0)
            {
                InputTools.ToggleButton(ref Component, ref GrasshopperDocument, z, 11, addOrMax);
            }
            DA.GetData(z, ref addOrMax);

            double[] weights;
            // weights comes back from ELDEREX with one entry per mesh vertex.
            MeshTools.KernelWeightOnVerticeMeshFromPoints(MeshPoints, points, radius, kernel, addOrMax, out weights);

            DA.SetDataList(0, weights);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override Bitmap Icon
        {
            get
            {
                //You can add image files to your project resources and access them like this:
                return Nautilus.Properties.Resources.KernelWeights;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("21F6AE0E-38F2-44F4-A807-28B23B440730"); }
        }
    }
}
