/*
 * Loads an image file into a PlaneImageSampler. The sampler applies the wired transformations and
 * places the image on a plane at the requested width and height, and is then asked for a colored
 * mesh, per vertex or per face depending on the mode. All inputs are read and type-checked first.
 * The file's existence is checked last, and only then is the sampler built. Both the mesh and the
 * sampler are output, so the sampler can feed components such as the anamorphic slat generator.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using ELDEREX;

namespace Nautilus
{
    /// <summary>
    /// Grasshopper component to load and sample an image onto a mesh plane.
    /// </summary>
    public class ImageToMeshComponent : GH_Component
    {
        public ImageToMeshComponent()
          : base("Image to Mesh", "ImgMesh", "Loads an image, applies operations, and creates a textured/displaced mesh on a plane.",
              "Nautilus", "ImageColors")
        {
        }

        public override GH_Exposure Exposure
        {
            get
            {
                // The component is hidden when the licence level is below 3.
                if (ELDEREX.SingletonLicence.Instance.GetLicenceLevel() < 3) return GH_Exposure.hidden;
                return (GH_Exposure)256;
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("File Path", "Path", "Path to the image file", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane", "Plane", "Base plane for the mesh", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddNumberParameter("Width", "Width", "Target physical width on plane", GH_ParamAccess.item, 100.0);
            pManager.AddNumberParameter("Height", "Height", "Target physical height (0 to calculate from aspect ratio)", GH_ParamAccess.item, 0.0);
            pManager.AddGenericParameter("TransformsImage", "TrImg", "List of IImageTransformation operations", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Mesh Mode", "Mode", "0: Vertex-based grid (W x H vertices), 1: Pixel-based quads (1 quad per pixel)", GH_ParamAccess.item, 0);
            pManager.AddGenericParameter("Displacement Options", "Displace", "DisplacementOptions for height displacement", GH_ParamAccess.item);

            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "Mesh", "Generated colored mesh", GH_ParamAccess.item);
            pManager.AddGenericParameter("ImageOnRect", "ImgRect", "PlaneImageSampler object that represents an image on a rectangle", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string path = string.Empty;
            Plane plane = Plane.WorldXY;
            double width = 100.0;
            double height = 0.0;
            List<IImageTransformation> ops = new List<IImageTransformation>();
            int modeIndex = 0; // Default to vertex-based mesh generation
            DisplacementOptions displacement = null;

            // The path is the only input without a default; if it is unwired or empty, the solve
            // ends with no output and no message.
            if (!DA.GetData(0, ref path) || string.IsNullOrEmpty(path)) return;
            DA.GetData(1, ref plane);
            DA.GetData(2, ref width);
            // Plane and width default to world XY and 100. Height 0 is passed to the sampler
            // unchanged.
            DA.GetData(3, ref height);

            // Retrieve transformations (since Param 4 is optional, handle list gracefully)
            List<GH_ObjectWrapper> ghOps = new List<GH_ObjectWrapper>();
            // GetDataList returns false when nothing is wired, leaving ops empty. Items that are
            // IImageTransformation are kept in wire order, so operations apply in that order. Null
            // items are dropped silently; any other object is dropped with a warning.
            if (DA.GetDataList(4, ghOps))
            {
                foreach (var op in ghOps)
                {
                    if (op?.Value is IImageTransformation trans)
                    {
                        ops.Add(trans);
                    }
                    else if (op != null)
                    {
                        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "One of the provided operations does not implement IImageTransformation and will be skipped.");
                    }
                }
            }

            // Retrieve mesh mode parameter
            DA.GetData(5, ref modeIndex);

            // Retrieve Displacement parameter
            GH_ObjectWrapper ghDisplacement = null;
            // Displacement stays null unless a DisplacementOptions arrives. An object of the wrong
            // type only warns, and meshing proceeds without displacement.
            if (DA.GetData(6, ref ghDisplacement) && ghDisplacement != null)
            {
                if (ghDisplacement.Value is DisplacementOptions displaceOpts)
                {
                    displacement = displaceOpts;
                }
                else
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Provided Displacement object is not a valid DisplacementOptions.");
                }
            }

            // The existence check runs after the inputs are read, so type warnings from above
            // still appear next to the missing-file error.
            if (!System.IO.File.Exists(path))
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "File does not exist.");
                return;
            }

            // Create PlaneImageSampler (loads, applies operations, and configures coordinates)
            var sampler = new PlaneImageSampler(path, plane, width, height, ops);

            // Generate mesh: Param 5 index 1 maps to Pixel-based quads (GetMeshColorOnFace), otherwise Vertex-based grid
            Mesh outMesh = (modeIndex == 1)
                ? sampler.GetMeshColorOnFace(displacement, true)
                : sampler.GetMeshColorOnVertex(displacement, true);

            // Only mode 1 selects per-face coloring; any other value, such as 2 or -1, gives the
            // per-vertex grid. The sampler is output too, so downstream components can reuse its
            // image and plane.
            DA.SetData(0, outMesh);
            DA.SetData(1, sampler);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return null;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("9D21F4C1-30A5-481E-9C80-5E45228EBF01"); }
        }
    }
}
