using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using ELDEREX;

namespace Nautilus.CurveOnMesh
{
    // Custom Grasshopper component which selects a loop of mesh faces from a chosen edge
    public class FaceLoopComponent : GH_Component
    {
        // Constructor: register component name, shortcut, category, and location
        public FaceLoopComponent()
          : base("Face Loop", "FaceLoop",
              "Selects a loop of mesh faces by picking an edge between any two faces in the loop.",
                "Nautilus", "CurveOnMesh")
        { }

        // Exposure: where component appears in the toolbar UI
        public override GH_Exposure Exposure => GH_Exposure.senary;

        // Register input parameters: Mesh, Edge Index, Reverse and Number
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Mesh input sink accepts a mesh
            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);

            // Edge Index specifies which edge to select the face loop from
            pManager.AddIntegerParameter("EdgeIndex", "Ie", "Edge Index", GH_ParamAccess.item, 0);

            // Reverse option passed to the loop computation
            pManager.AddBooleanParameter("Reverse", "R", "", GH_ParamAccess.item, true);

            // Number limits the maximum number of segments
            pManager.AddIntegerParameter("Number", "N", "Maximum number of segments", GH_ParamAccess.item, 10000);
        }

        // Register output parameters: Face Indexes and Mesh from faces
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Faces Index captures a list of integers
            pManager.AddIntegerParameter("Faces Index", "If", "List of Faces Indexes, as the one in mesh.Faces, the faces could be acessed using Mesh Explode",
                GH_ParamAccess.list);
            pManager.AddMeshParameter("Mesh from faces","Mf","", GH_ParamAccess.item);
        }

        // Main logic: solve for face indexes and mesh
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Retrieve the input mesh
            Mesh mesh = null;
            if (!DA.GetData(0, ref mesh)) return;

            // Retrieve the seed edge index
            int edgeIndex = 0;
            // Edge index, reverse and number all have defaults, so a missing value keeps 0, true
            // and 10000.
            DA.GetData(1, ref edgeIndex);

            bool reverse = true;
            DA.GetData(2, ref reverse);

            // Retrieve the segment count limit
            int number = 10000;
            DA.GetData(3, ref number);

            // Compute the edge ring and face loop on quads
            var EdgeRingQuadsTuple = MeshTools.EdgeRingFaceLoopOnQuads
              (mesh, edgeIndex, number, reverse);

            // Assign outputs: face indexes list and mesh built from those faces
            DA.SetDataList(0, EdgeRingQuadsTuple.Item3);
            // The output mesh contains only the loop faces, in the order of the index list.
            DA.SetData(1, MeshTools.GetMeshFromIndice(mesh, EdgeRingQuadsTuple.Item3));
        }

        // Icon image for component on ribbon (24×24 PNG or Bitmap)
        protected override System.Drawing.Bitmap Icon => Nautilus.Properties.Resources.FaceLoopComponent;

        // Unique component identifier
        public override Guid ComponentGuid => new Guid("5B6A6755-1D18-4265-A787-DED4E19338B6");

    }
}
