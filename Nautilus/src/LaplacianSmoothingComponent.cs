/*
 * Wraps mesh smoothing as a Grasshopper component. It reads a mesh, a naked-edge flag, optional
 * fixed vertex, edge and face index lists, an iteration count, a weighting choice and a damping
 * factor, then hands them to one of two MeshTools smoothing routines. The Cotan input picks the
 * routine, and damping is clamped and reaches only the cotangent routine. The tuple that comes
 * back is split into the smoothed mesh and the list of displacement vectors on the two outputs.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Linq;
using ELDEREX;

namespace Nautilus
{
    public class LaplacianSmoothingComponent : GH_Component
    {

        // ----------------------------------------------------------------
        public LaplacianSmoothingComponent() : base("Laplacian Smoothing", "LaplacianSmooth", "Mesh Laplacian smoothing, using as a base the script from Daniel Piker https://discourse.mcneel.com/t/looking-a-specific-mesh-smoothing-algorithm/86599/4", "Nautilus", "Mesh")
        {

        }

        // ----------------------------------------------------------------
        public override GH_Exposure Exposure => GH_Exposure.senary;

        // ----------------------------------------------------------------
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Naked Edges", "N", "If true naked vertices will be added", GH_ParamAccess.item, true);
            pManager.AddIntegerParameter("Vertex Index", "Iv", "List of vertexes index that are fixed", GH_ParamAccess.list);
            // Inputs 2 to 4 are optional, so an unconnected fixed list reaches the smoother as an
            // empty list rather than stopping the component.
            pManager[2].Optional = true;
            pManager.AddIntegerParameter("Edge Index", "Ie", "List of edges index that are fixed", GH_ParamAccess.list);
            pManager[3].Optional = true;
            pManager.AddIntegerParameter("Face Index", "If", "List of faces index that are fixed", GH_ParamAccess.list);
            pManager[4].Optional = true;
            pManager.AddIntegerParameter("Itterations", "Itt", "Number of itterations", GH_ParamAccess.item, 4);
            pManager[5].Optional = true;
            pManager.AddBooleanParameter("Cotan", "Cot", "If true use cotangent weights, Cotangent weighted Laplacian smoothing (often called cotangent-laplace or geometric Laplacian) " +
                "preserves mesh geometry much better than uniform averaging because it accounts for the actual edge angles and polygon areas rather than treating all adjacent vertices as equally spaced. ", GH_ParamAccess.item, true);
            pManager[6].Optional = true;
            // Damping has a default but is not marked optional; values outside [0.01, 1] are
            // clamped in SolveInstance rather than rejected.
            pManager.AddNumberParameter("Damping","Damp","Damping [0.01, 1]", GH_ParamAccess.item, 0.5);
        }

        // ----------------------------------------------------------------
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Smoothed Mesh", GH_ParamAccess.item);
            pManager.AddVectorParameter("Displacement", "Dv", "Displacement vector for each node", GH_ParamAccess.list);
        }

        // ----------------------------------------------------------------
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh mesh_in = null;
            // Without a mesh the component exits before reading the other inputs and leaves both
            // outputs empty.
            if(!DA.GetData(0, ref mesh_in)) { return;}

            bool addNakedVertices = true;
            DA.GetData(1, ref addNakedVertices);

            // Each fixed list starts empty and stays empty when nothing is connected, so the
            // smoother then sees no fixed indices.
            List<int> fixedVertices = new List<int>();
            DA.GetDataList(2, fixedVertices);

            List<int> fixedEdges = new List<int>();
            DA.GetDataList(3, fixedEdges);

            List<int> fixedFaces = new List<int>();
            DA.GetDataList(4, fixedFaces);

            int iterations = 4;
            DA.GetData(5, ref iterations);

            bool cotangent = true;
            DA.GetData(6, ref cotangent);

            double damping = 0.5;
            DA.GetData(7, ref damping);
            // Clamp into [0.01, 1]: an input of 1.5 becomes 1.0, 0 becomes 0.01, and 0.3 passes
            // unchanged.
            damping = Math.Min(1.0, Math.Max(0.01, damping));

            Tuple<Mesh, Vector3d[]> result = null;
            if (cotangent)
            {
                result = MeshTools.CotangentLaplacianSmoothing(mesh_in, addNakedVertices, fixedVertices, fixedEdges, fixedFaces, iterations, damping);
            }
            else
            {
                // The uniform routine takes no damping argument, so the damping input only affects
                // the cotangent path.
                result = MeshTools.FastLaplacianSmoothing(mesh_in, addNakedVertices, fixedVertices, fixedEdges, fixedFaces, iterations);
            }
            
            // Item1 is the smoothed mesh and Item2 the displacement vectors, written to outputs 0
            // and 1 in the order they were registered.
            DA.SetData(0, result.Item1);
            DA.SetDataList(1, result.Item2);
        }

        // ----------------------------------------------------------------
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.LaplacianSmoothingComponent;
            }
        }

        // ----------------------------------------------------------------
        public override Guid ComponentGuid => new Guid("57C0B3B9-5BB3-4E07-BE88-DF9758FAB365");

    }
}
