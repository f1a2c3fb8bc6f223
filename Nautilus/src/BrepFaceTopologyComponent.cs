using Grasshopper.Kernel;
using ELDEREX;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace Nautilus
{
    /// <summary>
    /// Splits a Brep into single-face Breps and returns, for each face, the indices of the faces
    /// connected to it.
    /// </summary>
    public class BrepFaceTopologyComponent : GH_Component
    {
        public BrepFaceTopologyComponent()
          : base("Brep Faces Topology", "BrepFacesTopo",
              "Output the connections between faces of a Brep ",
              "Nautilus", "Topology")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Brep", "B", "A BREP with multiple faces", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Faces", "F", "Deconstructed faces", GH_ParamAccess.list);
            pManager.AddIntegerParameter("FaceFaces", "FF", "Relation between faces, branch index is the index of face and each index in the branch is the index of the connected faces {face index}[indexes of faces in relation]", GH_ParamAccess.tree);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Brep b = null;

            // Without a Brep both outputs stay empty.
            if (!DA.GetData(0, ref b))
                return;

            List<Brep> faces = new List<Brep>();

            // Faces are added in b.Faces order, so face i in the list matches branch {i} of the
            // FaceFaces tree.
            for (int i = 0; i < b.Faces.Count; i++)
            {
                // The false argument means the shading meshes of the face are not copied.
                faces.Add(b.Faces[i].DuplicateFace(false));
            }

            DA.SetDataList(0, faces);

            // The topology is read from the original Brep, not from the duplicated faces.
            Grasshopper.DataTree<int> tree = TopologyTools.BrepFaceFacesTopology(b);
            DA.SetDataTree(1, tree);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.BrepFaceTopologyComponent1;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("E0C27652-F473-4040-B17F-E416E4AB49FB"); }
        }

    }
}
