/*
 * Holds two components that copy texture coordinates from a source mesh to a target mesh through
 * ColoringUVMesh. The hidden one builds a ColoringUVMesh from the source and outputs a single
 * target mesh. The other calls the static CopyingUV with a distance limit and a default UV and
 * outputs a list of meshes. Both require the source to carry exactly one texture coordinate per
 * vertex; otherwise they report an error and output nothing.
 */
using Grasshopper.Kernel;
using ELDEREX;
using Rhino.Geometry;
using System;

namespace Nautilus.ImageColors
{
    /// <summary>
    /// Hidden from the toolbar, but its ComponentGuid still lets existing definitions load it.
    /// UVfromMeshToMeshesComponent covers the same transfer with a list output.
    /// </summary>
    public class UVfromMeshToMeshComponentObsolete : GH_Component
    {
        public UVfromMeshToMeshComponentObsolete() : base(
              "UV from Mesh To Mesh",
              "UVfromTo",
              "Copy a UV coordinates from one mesh to another mesh, meshes must be close from one to another",
              "Nautilus",
              "ImageColors")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh From UV", "MfromUV", "Mesh with UV coordinates", GH_ParamAccess.item);
            pManager.AddMeshParameter("Mesh To no UV", "Mto", "Mesh that will have UV coordinates from Mesh From", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh To with UV", "MtoUV", "UV points", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh M1 = null;
            if (!DA.GetData(0, ref M1)) return;
            Mesh M2 = null;
            if (!DA.GetData(1, ref M2)) return;

            // One UV per vertex is the precondition. A source mesh with no texture coordinates, or
            // only a partial set, fails this test.
            if (M1.TextureCoordinates.Count == M1.Vertices.Count)
            {
                var uvFromMeshTransfer = new ColoringUVMesh(M1);
                // The output is whatever CopyUVtoAnotherMesh returns for the target mesh M2.
                DA.SetData(0, uvFromMeshTransfer.CopyUVtoAnotherMesh(M2));
            }
            else
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Mesh has no textures coordinates");
            }
        }

        protected override System.Drawing.Bitmap Icon => (System.Drawing.Bitmap)Nautilus.Properties.Resources.ResourceManager.GetObject("UV_to_UV_Component");

        public override Guid ComponentGuid => new Guid("5415C8C6-AE50-4C6A-8583-DD72ED823C17");
    }
    /// <summary>
    /// There is no Exposure override here, so the GH_Component default applies and this version
    /// stays listed.
    /// </summary>
    public class UVfromMeshToMeshesComponent : GH_Component
    {
        public UVfromMeshToMeshesComponent() : base(
              "UV from Mesh To Meshes",
              "UVfromTo",
              "Copy a UV coordinates from one mesh to another mesh, output mutiple meshes",
              "Nautilus",
              "ImageColors")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh From UV", "MfromUV", "Mesh with UV coordinates", GH_ParamAccess.item);
            pManager.AddMeshParameter("Mesh To no UV", "Mto", "Mesh that will have UV coordinates from Mesh From", GH_ParamAccess.item);
            pManager.AddNumberParameter("Limit", "L", "Limit distance", GH_ParamAccess.item, 1.0);
            // Only the X and Y of this point are used, as the U and V of the fallback coordinate.
            pManager.AddPointParameter("Default UV", "UV", "UV defaul", GH_ParamAccess.item, new Point3d(0.01, 0.01, 0.0));
        }
       
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Meshes To with UV", "MtoUV", "Meshes with UV, join them to have a single mesh", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh M1 = null;
            if (!DA.GetData(0, ref M1)) return;
            Mesh M2 = null;
            if (!DA.GetData(1, ref M2)) return;
            double limitDistance = 1.0;
            DA.GetData(2, ref limitDistance);
            // The Z of this local default is never read, since only X and Y reach the Point2f
            // below.
            Point3d defaultUV = new Point3d(0.01, 0.01,1);
            DA.GetData(3, ref defaultUV);

            if (M1.TextureCoordinates.Count == M1.Vertices.Count)
            {
                // The limit distance and fallback UV are handed to CopyingUV, which decides how
                // they apply and how many meshes come back. The output description asks users to
                // join those meshes.
                DA.SetDataList(0, ColoringUVMesh.CopyingUV(M1, M2, limitDistance, new Point2f((float)defaultUV.X, (float)defaultUV.Y)));
            }
            else
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Mesh has no textures coordinates");
            }
        }

        protected override System.Drawing.Bitmap Icon => (System.Drawing.Bitmap)Nautilus.Properties.Resources.ResourceManager.GetObject("UV_to_UV_Component");

        public override Guid ComponentGuid => new Guid("ABF797DC-68F8-4ED1-B07F-726E70D831FE");
    }
}
