/*
 * Wraps ELDEREX.ZebraMeshGenerator as a Grasshopper component that refines a mesh and gives each
 * vertex a zebra stripe value as seen from a point of view. SolveInstance first reads the three
 * required inputs (mesh, point of view, plane), returning early if any is missing, then reads five
 * optional settings whose local defaults repeat the registered ones. After rejecting an invalid
 * mesh it configures the generator with a clamped mode and the other settings, calls Generate
 * once, and sends the refined mesh and per-vertex values to the outputs, or raises a warning when
 * no refined mesh comes back.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino.Geometry;

namespace Nautilus
{    
    public class ZebraMeshGeneratorComponent : GH_Component
    {
        private GH_Document GrasshopperDocument;
        private IGH_Component Component;

        public ZebraMeshGeneratorComponent() : base(
          "Zebra Mesh Generator", "ZebraMesh",
          "Generates an adaptive watertight mesh with view-dependent reflection angles or linear stripes.",
          "Nautilus", "MeshCalc")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Base mesh to subdivide and evaluate", GH_ParamAccess.item);
            pManager.AddPointParameter("Point of View", "POV", "Camera or view point for reflection calculations", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Zebra Plane", "Pl", "Plane mapping the reflection domain", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Mapping Mode", "Mode", "0: Radial (Tube), 1: Parallel (Linear stripes)", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("Max Depth", "D", "Maximum subdivision depth for high gradient areas", GH_ParamAccess.item, 3);
            pManager.AddNumberParameter("Angle Threshold", "Thresh", "Angle gradient threshold to trigger edge splitting", GH_ParamAccess.item, 0.05);
            pManager.AddNumberParameter("Hole Radius", "Radius", "Radius of the singularity/pole cutout hole (Radial mode only)", GH_ParamAccess.item, 0.15);
            pManager.AddNumberParameter("Stripe Scale", "Scale", "Spacing/width scale for Parallel linear stripes (Parallel mode only)", GH_ParamAccess.item, 10.0);
            
            // Only the mesh, point of view and plane at indices 0 to 2 are required; the five
            // settings fall back to their registered defaults.
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
            pManager[7].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Refined Mesh", "Mesh", "Subdivided mesh with UV coordinates assigned as weights", GH_ParamAccess.item);
            pManager.AddNumberParameter("Vertex Angles", "Angles", "Evaluated un-wrapped weight for each mesh vertex, must be between [0, 1] but can go after 1, so use Mesh Iso Splitting with Periodic = true", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Component = this;
            GrasshopperDocument = OnPingDocument();

            Mesh mesh = null;
            if (!DA.GetData(0, ref mesh)) return;

            Point3d pov = Point3d.Origin;
            if (!DA.GetData(1, ref pov)) return;

            Plane maskPlane = Plane.WorldXY;
            if (!DA.GetData(2, ref maskPlane)) return;

            int modeInt = 0;
            DA.GetData(3, ref modeInt);

            int maxDepth = 3;
            DA.GetData(4, ref maxDepth);

            double angleThreshold = 0.05;
            DA.GetData(5, ref angleThreshold);

            double holeRadius = 0.15;
            DA.GetData(6, ref holeRadius);

            double stripeScale = 10.0;
            DA.GetData(7, ref stripeScale);

            // A mesh that is present but not valid ends the solve without any warning, leaving
            // both outputs empty.
            if (mesh == null || !mesh.IsValid) return;

            ELDEREX.ZebraMeshGenerator generator = new ELDEREX.ZebraMeshGenerator
            {
                Mode = (ELDEREX.ZebraMappingMode)Math.Max(0, Math.Min(1, modeInt)),
                MaxDepth = maxDepth,
                AngleThreshold = angleThreshold,
                HoleRadius = holeRadius,
                StripeScale = stripeScale
            };

            ELDEREX.ZebraMeshGenerator.ZebraResult result = generator.Generate(mesh, pov, maskPlane);

            // A null result and a result without a refined mesh are handled the same way: a
            // warning and no outputs.
            if (result == null || result.RefinedMesh == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to generate zebra mesh.");
                return;
            }

            DA.SetData(0, result.RefinedMesh);
            // VertexAngles is output as given; values above 1 can occur, as the output description
            // notes, which is why periodic iso splitting is advised downstream.
            DA.SetDataList(1, result.VertexAngles);
        }

        protected override Bitmap Icon
        {
            get
            {
                return Nautilus.Properties.Resources.ZebraTubeComponent;
            }
        }

        public override Guid ComponentGuid
        {
            // The GUID identifies the component in saved Grasshopper files, so changing it breaks
            // existing definitions that use it.
            get { return new Guid("7B28C3E1-F94A-4D2B-8A3E-9F83C12D5E6F"); }
        }
    }
}
