/*
 * Grasshopper component that subdivides a mesh according to one boolean per topology edge and
 * outputs the result coloured by the per-vertex values it gets back. SolveInstance reads the mesh
 * and the edge flags, attaches preset controls to the Negate and Method inputs when they have no
 * source, and checks the flag count against the mesh. It then optionally inverts the flags and
 * hands them, with the method, to MeshTools.SubdivideMeshOnEdges. The returned values are used
 * both to colour the new mesh through ELDEREX.MeshTools.ColorMeshListUnit and as the Weights
 * output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Grasshopper.Kernel;
using Rhino.Geometry;

using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using ELDEREX;
using System.Linq;
using Grasshopper;

namespace Nautilus.CurveOnMesh
{
    public class ColorMeshValleyOnEdgesComponent : GH_Component
    {

        /// <summary>
        /// Set at the start of each solve and passed by ref to InputTools whenever a preset control
        /// is attached to an unconnected input.
        /// </summary>
        GH_Document GrasshopperDocument;
        IGH_Component Component;
        public ColorMeshValleyOnEdgesComponent()
          : base("Color Mesh Valley On Edges Component", "ColorMeshValleyOnEdges",
            "Description",
            "Nautilus", "xTest")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary ;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);
            pManager.AddBooleanParameter("UseEdge", "Be", "For each edge if true, the edge middle will be a Valley", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Negate", "N", "if true will negate all the values in BE" , GH_ParamAccess.item, false);
            // The integer is passed unchanged to MeshTools.SubdivideMeshOnEdges, and the preset
            // list built below gives the three choices in the same 0, 1, 2 order.
            pManager.AddIntegerParameter("Method","M","Method to divide 0 (quad and points added on center), 1 (triangle and points added on center) or 2 (triangles loop subdivision)", GH_ParamAccess.item, 0);

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Subdivided colored Mesh", GH_ParamAccess.item);
            pManager.AddNumberParameter("Weights", "Wv", "1 or 0 for each vertex of mesh", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh mesh = null;
            if (!DA.GetData(0, ref mesh))
            { return; }

            // One boolean is expected per topology edge, in topology edge order; because the count
            // check comes after the presets, controls still get attached when a mismatch stops the
            // solve.
            List<bool> BE = new List<bool>();
            if (!DA.GetDataList(1, BE))
            { return; }

            Component = this;
            GrasshopperDocument = OnPingDocument();

            //******************
            // Preset parameter
            //******************

            int inputIndex = 2;
            bool isButtonChecked = false;

            // When nothing feeds Negate, InputTools.ToggleButton is called for it; the value used
            // is still read from the input on the next line.
            if (Component.Params.Input[inputIndex].SourceCount == 0)
            {
                InputTools.ToggleButton(ref Component, ref GrasshopperDocument, inputIndex, 11, isButtonChecked);
            }

            DA.GetData(2, ref isButtonChecked);

            int method = 0;

            inputIndex = 3;
            if (Component.Params.Input[inputIndex].SourceCount == 0)
            {
                var Modelist = new List<string>(new string[]
                {
                    "Quads and point on center",
                    "Triangles and point on center",
                    "Triangles",
                });

                InputTools.List(ref Component, ref GrasshopperDocument, inputIndex, 11, Modelist);
            }

            DA.GetData(3, ref method);


            //******************
            // Traitement
            //******************

            if (mesh.TopologyEdges.Count != BE.Count)
            {
                // Example: a single quad has 4 topology edges, so exactly 4 booleans are accepted;
                // 3 or 5 end the solve with this error and no output.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Not the same number of edges and values for edge, there must be " + mesh.TopologyEdges.Count.ToString() + " values");
                return;
            }

            // BE2 starts as a copy so BE is never altered; with Negate it is refilled with each
            // value inverted, e.g. [true, false, true] becomes [false, true, false].
            List<bool> BE2 = new List<bool>(BE);
            if (isButtonChecked)
            {
                BE2.Clear();
                foreach (bool b in BE)
                {
                    BE2.Add(! b);
                }
            }

            Mesh meshOut;
            double[] valueOut;

            // The subdivided mesh and its value array come back through out parameters; method
            // selects which of the three schemes is used.
            MeshTools.SubdivideMeshOnEdges(mesh, BE2, out meshOut, out valueOut, method);

            List<double> val = valueOut.ToList();
            // The same value list is passed as all three colour lists, and the raw array goes out
            // unchanged as Weights.
            DA.SetData(0, ELDEREX.MeshTools.ColorMeshListUnit(meshOut, val, val, val));
            DA.SetDataList(1, valueOut);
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
            get { return new Guid("948087F0-94DC-4B94-83E7-004414B7CC4C"); }
        }
    }
}
