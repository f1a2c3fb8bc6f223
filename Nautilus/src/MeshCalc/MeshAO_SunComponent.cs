/*
 * Grasshopper component that computes one ambient occlusion value per mesh vertex with
 * MeshToolsMeasure.MeshAmbientOcclusionSun, restricted by a light direction and a half opening
 * angle. It outputs the values and a copy of the mesh colored through a gradient. The angle is
 * bounded to 1–180 degrees and converted to radians before the call. Calculation happens only
 * while Calculate is true, and the result is cached in tab_aos for later solves whose mesh has the
 * same vertex count. The gradient comes from a linked gradient control, a castable input value, or
 * a built-in default.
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

namespace Nautilus.MeshCalc
{ 
    public class MeshAO_SunComponent : GH_Component
    {
        /// <summary>
        /// Reassigned at each solve and passed by reference to InputTools.Button.
        /// </summary>
        GH_Document GrasshopperDocument;
        IGH_Component Component;

        /// <summary>
        /// Cached per-vertex result. It is null until the first run with Calculate true and
        /// survives later solves.
        /// </summary>
        double[] tab_aos;

        /// <summary>
        /// Index returned when the gradient input is registered. SolveInstance uses it instead of a
        /// literal, so it stays right if inputs are reordered.
        /// </summary>
        int inputGradient;

        public MeshAO_SunComponent() : base("Ambient Occlusion on mesh, Sun", "AO_Sun", "Calculate Ambient Occlusion on each vertex using a sort of spot defined with a direction and an angle", "Nautilus", "MeshCalc")
        {
        }


        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);
            // The direction defaults to (1, 1, 1) and is passed without normalizing.
            pManager.AddVectorParameter("Vector", "V", "Direction Of Light", GH_ParamAccess.item, new Vector3d(1.0, 1.0, 1.0));
            pManager.AddNumberParameter("Angle°", "A", "Half angle of openeing (°) [1° 180°]", GH_ParamAccess.item, 10.0);
            pManager.AddIntegerParameter("Number of rays", "N", "Number of rays", GH_ParamAccess.item, 100);
            pManager.AddBooleanParameter("Calculate", "C", "If true calculation is done", GH_ParamAccess.item, false);
            inputGradient = pManager.AddGenericParameter("Gradient", "Gr", "Connect a Gradient to control the output coloring, by default Red Yellow Green Blue White", GH_ParamAccess.item);

            pManager[inputGradient].Optional = true;


        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Colored Mesh", "M ", "Colored Mesh", GH_ParamAccess.item);
            pManager.AddNumberParameter("AO", "AOv", "Ambient Occlusion per Vertex [0, 1]", GH_ParamAccess.list);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Component = this;
            GrasshopperDocument = OnPingDocument();

            Mesh mesh = null;
            if (!DA.GetData(0, ref mesh)) return;

            Vector3d vecLocal = new Vector3d(1, 1, 1);
            DA.GetData(1, ref vecLocal);

            double angle = 10;
            DA.GetData(2, ref angle);
            // The angle is passed through ELDEREX.Tools.Clamp with bounds 1 and 180, then
            // converted from degrees to radians. For example, the default 10 becomes 10·π/180 ≈
            // 0.1745.
            angle = ELDEREX.Tools.Clamp(angle, 1, 180);
            angle = angle * (Math.PI / 180);

            int N = 100;
            DA.GetData(3, ref N);

            bool RUN = false;
            // Calculate sits at index 4 here, so the button call and the read below both use 4.
            // While nothing is wired to it, ELDEREX.InputTools.Button is called for that input.
            if (Params.Input[4].SourceCount == 0) ELDEREX.InputTools.Button(ref Component, ref GrasshopperDocument, 4, CenterX: 11);
            DA.GetData(4, ref RUN);

            //for the gradient
            double[] pos = { 0, 0.25, 0.50, 0.75, 0.999, 1 }; //default value for gradient
            Color[] col = { Color.Red, Color.Yellow, Color.Green, Color.Cyan, Color.Blue, Color.White }; //default value for Color for gradient
            GH_Gradient gradient = new GH_Gradient(pos, col);

            
            // Only the first source counts. A gradient control with a gradient is used directly;
            // otherwise the value is read and cast, keeping the default if the cast fails.
            if (Params.Input[inputGradient].Sources.Count > 0)
            {
                var guid = Params.Input[inputGradient].Sources[0].Attributes.GetTopLevel.DocObject.InstanceGuid;
                var obj = GrasshopperDocument.FindObject(guid, true);
                if (obj != null && obj is GH_GradientControl && ((GH_GradientControl)obj).Gradient != null)
                {
                    gradient = ((GH_GradientControl)obj).Gradient;
                }
                else
                {
                    GH_ObjectWrapper gradOjectWrapper = null;
                    // If the optional input has a source but no value, the solve returns with no
                    // outputs.
                    if (!DA.GetData(inputGradient, ref gradOjectWrapper)) return;

                    if (!gradOjectWrapper.CastTo<GH_Gradient>(ref gradient))
                    {
                        gradient = new GH_Gradient(pos, col);
                    }
                }
            }


            if (RUN)
            {
                // The vector, the radian angle and N go through unchanged, and the returned array
                // replaces the cache.
                tab_aos = MeshToolsMeasure.MeshAmbientOcclusionSun(mesh, vecLocal,angle, N);
            }


            // Cached values are applied only if they match the current vertex count. For example,
            // values from a 300-vertex mesh are not shown on a 310-vertex one.
            if (tab_aos != null && mesh.Vertices.Count == tab_aos.Length)
            {
                DA.SetData(0, MeshTools.ColorMeshListGradientAutoScale(mesh, tab_aos.ToList(), gradient));
                DA.SetDataList(1, tab_aos);
            }
        }

        protected override Bitmap Icon => Properties.Resources.MeshAmbienOcclusionSunComponent;

        public override Guid ComponentGuid => new Guid("E8CC8A8F-5453-4618-9CD1-354B3C13FBC6");
    }

}
