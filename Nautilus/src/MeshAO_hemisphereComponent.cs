/*
 * Grasshopper component that computes one ambient occlusion value per mesh vertex with
 * MeshToolsMeasure.MeshAmbientOcclusionHemisphere. It outputs those values along with a copy of
 * the mesh colored through a gradient. The computation runs only on solves where Calculate is
 * true. The result is kept in tab_aos, so later solves with Calculate false still output the last
 * values, provided the vertex count matches. The gradient comes from a connected gradient control,
 * from a wrapped gradient value, or from a built-in default.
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
    public class MeshAO_hemisphereComponent : GH_Component
    {
        /// <summary>
        /// Both fields are reassigned at the start of every solve and passed by reference to
        /// InputTools.Button.
        /// </summary>
        GH_Document GrasshopperDocument;
        IGH_Component Component;

        /// <summary>
        /// Last computed values, one per vertex. The array is null until the first solve with
        /// Calculate true and persists between solves.
        /// </summary>
        double[] tab_aos ;

        public MeshAO_hemisphereComponent() : base("Ambient Occlusion on Mesh, Hemisphere", "AO_HSph", "Calculate Ambient Occlusion on each vertex of a mesh, uses an hemisphere oriented with the normal", "Nautilus", "MeshCalc")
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
            // When nothing is wired to Calculate (input 2), ELDEREX.InputTools.Button is called
            // for that input before its value is read.
            if (Params.Input[2].SourceCount == 0) ELDEREX.InputTools.Button(ref Component, ref GrasshopperDocument, 2, CenterX: 11);
            DA.GetData(2, ref RUN);

            //for the gradient
            double[] pos = { 0, 0.25, 0.50, 0.75, 0.999, 1 }; //default value for gradient
            Color[] col = { Color.Red, Color.Yellow, Color.Green, Color.Cyan, Color.Blue, Color.White }; //default value for Color for gradient
            GH_Gradient gradient = new GH_Gradient(pos, col);


            // Only the first source is inspected. If its top-level object is a gradient control
            // holding a gradient, that gradient is used directly. Otherwise the input value is
            // read and cast, and the default is kept if the cast fails.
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
                    // If the optional input yields no value here, the solve returns without
                    // setting either output.
                    if (!DA.GetData(3, ref gradOjectWrapper)) return;

                    if (!gradOjectWrapper.CastTo<GH_Gradient>(ref gradient))
                    {
                        gradient = new GH_Gradient(pos, col);
                    }
                }
            }


            // N is passed on unchecked. With Calculate false, tab_aos keeps whatever an earlier
            // run stored.
            if (RUN)
            {
                tab_aos = MeshToolsMeasure.MeshAmbientOcclusionHemisphere(mesh, N);
            }


            // The length check blocks applying values computed for a mesh with another vertex
            // count. For example, a 500-value array on a 480-vertex mesh sets no outputs.
            if (tab_aos != null && mesh.Vertices.Count == tab_aos.Length)
            {
                DA.SetData(0, MeshTools.ColorMeshListGradientAutoScale(mesh, tab_aos.ToList(), gradient));
                DA.SetDataList(1, tab_aos);
            }
        }

        protected override Bitmap Icon => Properties.Resources.MeshAmbienOcclusionComponent;

        public override Guid ComponentGuid => new Guid("6956800D-B6F6-4FE3-AB80-3EE251250645");
    }

}
