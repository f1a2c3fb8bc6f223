using Grasshopper.Kernel;
using ELDEREX;
using Rhino.Collections;
using Rhino.Geometry;
using System;

namespace Nautilus
{
    /// <summary>
    /// Returns every mesh face as its own mesh and, per face, the indices of the faces that share
    /// an edge with it.
    /// </summary>
    public class MeshFaceComponent : GH_Component
    {
        public MeshFaceComponent()
          : base("Mesh Faces Topology", "MeshFacTopo",
              "For all faces of a mesh return the adjacent faces index that share an edge",
              "Nautilus", "Topology")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Faces", "F", "Faces as mesh", GH_ParamAccess.list);
            pManager.AddIntegerParameter("FaceFaces", "FF", "Relation between faces", GH_ParamAccess.tree);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh m = null;

            // Without a mesh both outputs stay empty.
            if (!DA.GetData(0, ref m))
                return;

            // The face list and the FaceFaces tree come from two separate helpers working on the
            // same mesh m.
            DA.SetDataList(0, MeshTools.MeshExplodeExtractAllFacesAsMeshes(m));

            Grasshopper.DataTree<int> tree = TopologyTools.MeshFaceFacesTopology(m);

            DA.SetDataTree(1, tree);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                    return Properties.Resources.MeshFaceComponent;
                }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("B8B1DBD5-FBEC-42EE-997B-CE163F0D9816"); }
        }
    }
}
