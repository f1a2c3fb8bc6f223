/*
 * Removes degenerate faces from a mesh, can orient it to agree with a guide geometry, and can
 * strip non-manifold faces in repeated passes. SolveInstance runs these steps in that order on the
 * same mesh variable and then sends the result to the single output. The guide step is skipped
 * when no guide is given, and the non-manifold step runs only when its flag is true.
 */
using System;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper;
using Rhino;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Expressions;
using Grasshopper.Kernel.Parameters;
using ELDEREX;


namespace Nautilus
{
    public class HealAndOrientMeshComponent : GH_Component
    {
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        public HealAndOrientMeshComponent()
          : base("Heal And Orient a Mesh", "HealOrientMesh", "This tools suppress the degerated faces which cause the \"Invalid Mesh\", it also orients the mesh with the help of a master object", "Nautilus", "Mesh")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh to be healed and/or oriented", "M", "Mesh", GH_ParamAccess.item);
            pManager.AddGeometryParameter("Guide Geometry", "G", "Brep, mesh, surface or SubD guide geometry used to orient the mesh", GH_ParamAccess.item);
            pManager[1].Optional = true;
            pManager.AddBooleanParameter("Non Manifold", "NMf", "If true suppress faces where there is a non manifold edge or point, do an itterative cleaning with a max number of itterations of 100", GH_ParamAccess.item, false );
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Healed Mesh", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh mesh = null;
            if (!DA.GetData(0, ref mesh)) return;

            GeometryBase guide = null;
            // The result of this read is not checked; with the optional input left unconnected,
            // the guide stays null and orientation is skipped.
            DA.GetData(1, ref guide);

            bool nm_heal = false;
            DA.GetData(2, ref nm_heal);

            // Healing runs before orientation, so orientation works on a mesh with degenerate
            // faces removed.
            mesh = MeshTools.HealMesh(mesh);

            if (guide != null)
             MeshTools.OrientMesh(guide, ref mesh, Math.Max(mesh.GetBoundingBox(false).Diagonal.Length / 10.0, guide.GetBoundingBox(false).Diagonal.Length / 10) );

            if (nm_heal)
            {
                int nbRemovedFaces = 0;
                // iter_i ends as the number of passes that removed faces: removals of 5, then 2,
                // then 0 set it to 1, then 2, then break, giving a total of 7.
                int iter_i = 1;
                // Removing faces can create new non-manifold elements, so removal repeats until a
                // pass removes nothing, up to 100 passes.
                for (int i = 0; i < 100; i++)
                {
                    int res = MeshTools.RemoveNonManifoldElements(mesh);
                    nbRemovedFaces = nbRemovedFaces + res;
                    if (res == 0) break;
                    else iter_i = i +1;
                }
                // The remark appears only when at least one face was removed.
                if( nbRemovedFaces > 0 )
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Number of faces removed =" + nbRemovedFaces.ToString() + " and " + iter_i.ToString() +" itterations done");
            }

            DA.SetData(0, mesh);
        }
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // Provides an Icon for every component that will be visible in the User Interface.
                // Icons need to be 24x24 pixels.
                return Properties.Resources.HealAndOrientMeshComponent;
            }
        }

        /// <summary>
        /// The saved definitions refer to the component by this GUID, so it must stay fixed.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("BA2394F0-AD6C-4C11-9FEA-F72A54DB9E93"); }
        }
    }
}
