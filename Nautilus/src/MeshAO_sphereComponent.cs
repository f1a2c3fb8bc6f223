/*
 * Grasshopper component that computes one ambient occlusion value per mesh vertex with
 * MeshToolsMeasure.MeshAmbientOcclusionSphere. It outputs those values and a copy of the mesh
 * colored by them through a gradient. Calculation happens only while Calculate is true. The last
 * result is cached in tab_aos and reused on later solves whenever the current mesh has the same
 * vertex count. The gradient is taken from a linked gradient control, from a castable input value,
 * or from a six-stop default.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI;
using Grasshopper.GUI.Gradient;
using Rhino.Geometry;
using Grasshopper.GUI.Canvas;
using System.Windows.Forms;
using Grasshopper.Kernel.Special;
using Grasshopper;
using ELDEREX;
using System.Linq;
using System.Security.Cryptography;
using Grasshopper.Kernel.Parameters;
using Rhino.Collections;
using Rhino.Runtime;
using Rhino.UI.Controls;
using Rhino.Display;
using GH_IO.Types;
using GH_IO;
using Rhino.FileIO;
using System.Runtime.Remoting;
using System.Runtime.InteropServices;
using System.Transactions;
using Rhino.DocObjects;
using Rhino;
using System.Data;
using System.Drawing.Printing;
using GH_IO.Serialization;

namespace Nautilus
{
    public class MeshAO_sphereComponent : GH_Component
    {
        /// <summary>
        /// Refreshed at the start of each solve so the references passed to InputTools.Button point
        /// at this component and its current document.
        /// </summary>
        GH_Document GrasshopperDocument;
        IGH_Component Component;

        /// <summary>
        /// Cached result, null before the first calculation and not cleared when inputs change.
        /// </summary>
        double[] tab_aos;

        public MeshAO_sphereComponent() : base("Ambient Occlusion on Mesh, Sphere", "AO_Sph", "Calculate Ambient Occlusion on each vertex of a mesh, uses a sphere", "Nautilus", "MeshCalc")
        {
        }


        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Number of rays", "N", "Number of rays", GH_ParamAccess.item, 100);
            pManager.AddBooleanParameter("Calculate", "C", "If true calculation is done", GH_ParamAccess.item, false);
            pManager.AddGenericParameter("Gradient", "Gr", "Connect a Gradient to control the output coloring, by default Red Yellow Green Blue White", GH_ParamAccess.item);

            pManager[3].Optional = true;


        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Colored Mesh", "M ", "Colored Mesh", GH_ParamAccess.item);
            pManager.AddNumberParameter("AO", "AOv", "Ambient Occlusion per Vertex  [0, 1]", GH_ParamAccess.list);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Component = this;
            GrasshopperDocument = OnPingDocument();

            Mesh mesh = null;
            if (!DA.GetData(0, ref mesh)) return;

            int N = 100;
            DA.GetData(1, ref N);

            bool RUN = false;
            // ELDEREX.InputTools.Button is called for input 2 only while that input has no wired
            // source, then the value is read as usual.
            if (Params.Input[2].SourceCount == 0) ELDEREX.InputTools.Button(ref Component, ref GrasshopperDocument, 2, CenterX: 11);
            DA.GetData(2, ref RUN);

            //for the gradient
            double[] pos = { 0, 0.25, 0.50, 0.75, 0.999, 1 }; //default value for gradient
            Color[] col = { Color.Red, Color.Yellow, Color.Green, Color.Cyan, Color.Blue, Color.White }; //default value for Color for gradient
            GH_Gradient gradient = new GH_Gradient(pos, col);


            // The first source's top-level document object is looked up by instance GUID. A
            // gradient control with a non-null gradient wins, and any other source falls back to
            // reading and casting the input value.
            if (Params.Input[3].Sources.Count > 0)
            {
                var guid = Params.Input[3].Sources[0].Attributes.GetTopLevel.DocObject.InstanceGuid;
                var obj = GrasshopperDocument.FindObject(guid, true);
                if (obj != null && obj is GH_GradientControl && ((GH_GradientControl)obj).Gradient != null)
                {
                    gradient = ((GH_GradientControl)obj).Gradient;
                }
                else
                {
                    GH_ObjectWrapper gradOjectWrapper = null;
                    // A connected source that supplies no value ends the solve here, leaving both
                    // outputs unset.
                    if (!DA.GetData(3, ref gradOjectWrapper)) return;

                    // A value that cannot be cast to GH_Gradient does not stop the solve; the
                    // default gradient is rebuilt instead.
                    if (!gradOjectWrapper.CastTo<GH_Gradient>(ref gradient))
                    {
                        gradient = new GH_Gradient(pos, col);
                    }
                }
            }


            if (RUN)
            {
                // Runs only when Calculate is true, and replaces the cached array entirely.
                tab_aos = MeshToolsMeasure.MeshAmbientOcclusionSphere(mesh, N);
            }


            // Outputs appear only when a cached result exists and matches the vertex count. For
            // example, after a run on a 1000-vertex mesh, switching to a 900-vertex mesh with
            // Calculate false gives no output.
            if (tab_aos != null && mesh.Vertices.Count == tab_aos.Length)
            {
                DA.SetData(0, MeshTools.ColorMeshListGradientAutoScale(mesh, tab_aos.ToList(), gradient));
                DA.SetDataList(1, tab_aos);
            }
        }

        protected override Bitmap Icon => Properties.Resources.MeshAmbienOcclusionComponent;

        public override Guid ComponentGuid => new Guid("1A2ED968-6778-4F0F-8F3C-349710ADEEF1");
    }

}
