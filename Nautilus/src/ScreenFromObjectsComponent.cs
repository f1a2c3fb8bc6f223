/*
 * Converts the input geometry to meshes, joins them into one mesh and passes it to
 * MeshAnalysis.MakeScreenAround with a view direction and a pixel grid size. That call returns a
 * front and a back screen mesh. Before reading the pixel counts and the All flag, the solve calls
 * InputTools helpers for any of those inputs that has nothing wired. It passes the component and
 * its document to those helpers through two fields that it sets during the solve.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using ELDEREX;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Nautilus
{
    public class ScreenFromObjectsComponent : GH_Component
    {
        /// <summary>
        /// Both fields are assigned at each solve, just before the InputTools calls that take them
        /// by reference; they hold this component and the document that owns it.
        /// </summary>
        private GH_Document GrasshopperDocument;
        private IGH_Component Component;

        public ScreenFromObjectsComponent()
            : base("Screen from Objects", "Screen", "Make a screen from objects and view direction, to be used as Radiographic Film for X-Ray component",
                  "Nautilus", "ImageColors")
        { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Objects", "Objects", "Objects that will be used to dimesion the screen", GH_ParamAccess.list);
            pManager.AddVectorParameter("View direction", "V", "Direction of the projection", GH_ParamAccess.item, Vector3d.XAxis);
            pManager.AddIntegerParameter("Pixels Width", "W", "Number of pixels for the width [2, 10000]", GH_ParamAccess.item, 100);
            pManager.AddIntegerParameter("Pixels Height", "H", "Number of pixels for the height [2, 10000]", GH_ParamAccess.item, 100);
            pManager.AddBooleanParameter("All", "All", "If true, screen include all object", GH_ParamAccess.item, true);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Front Screen", "fScr", "Front Screen represented by a mesh", GH_ParamAccess.item);
            pManager.AddMeshParameter("Back Screen", "bScr", "Back Screen inrepresented by a mesh", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<IGH_GeometricGoo> objectList = new List<IGH_GeometricGoo>();
            List<Mesh> meshs = new List<Mesh>();

            if (!DA.GetDataList(0, objectList))
                return;

            // t_indexs maps each input index to its position in meshs, or -1 when conversion
            // fails, and indexMap holds the reverse. With three inputs where the second fails,
            // t_indexs is [0, -1, 1] and indexMap is [0, 2].
            int[] t_indexs = new int[objectList.Count];
            var indexMap = new System.Collections.Generic.List<int>();

            int validInterfaceCount = 0;

            for (int i = 0; i < objectList.Count; i++)
            {
                t_indexs[i] = -1;
                Mesh m = null;

                // Secondary conversion allows more conversion routes than exact conversion. Inputs
                // that still fail are skipped without a message.
                if (GH_Convert.ToMesh(objectList[i], ref m, GH_Conversion.Secondary))
                {
                    t_indexs[i] = validInterfaceCount;
                    indexMap.Add(i);
                    meshs.Add(m);
                    validInterfaceCount++;
                }
            }

            // If no input converts, the solve ends with no output and no message.
            if (meshs == null || meshs.Count == 0)
                return;

            // Appending merges all meshes into one, so the screen is sized around the whole set
            // rather than one object.
            Mesh m_allopt = new Mesh();
            m_allopt.Append(meshs);

            Vector3d view_dir = Vector3d.XAxis;
            DA.GetData(1, ref view_dir);
            // A zero-length direction falls back to the X axis, which is also the default.
            if (view_dir.Length < double.Epsilon)
                view_dir = Vector3d.XAxis;

            Component = this;
            GrasshopperDocument = OnPingDocument();

            int pixels_u = 100;
            int parM = 2;
            // InputTools.Slider is called only when input 2 has no source; the pixel count is then
            // read normally, so a wired value is used as given.
            if (Component.Params.Input[parM].SourceCount == 0)
            {
                InputTools.Slider(ref Component, ref GrasshopperDocument, parM, 11, 2, 2000, 0, 100);
            }
            DA.GetData(parM, ref pixels_u);

            int pixels_v = 100;
            parM = 3;

            // The same rule applies to the height pixel count on input 3.
            if (Component.Params.Input[parM].SourceCount == 0)
            {
                InputTools.Slider(ref Component, ref GrasshopperDocument, parM, 11, 2, 2000, 0, 100);
            }
            DA.GetData(parM, ref pixels_v);

            bool all = true;
            parM = 4;
            // The same rule applies to the All flag on input 4, using InputTools.ToggleButton with
            // the current value.
            if (Component.Params.Input[parM].SourceCount == 0)
            {
                InputTools.ToggleButton(ref Component, ref GrasshopperDocument, parM, 11, all);
            }
            DA.GetData(parM, ref all);



            Mesh front;
            Mesh back;
            // The out arguments come back before front, while the outputs list front first;
            // swapping either pair would swap the screens.
            MeshAnalysis.MakeScreenAround(m_allopt, view_dir, pixels_u, pixels_v, all, out back, out front);

            DA.SetData(0, front);
            DA.SetData(1, back);

        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // Unlike the other components in this set, this one returns an icon from the
                // project resources.
                return Nautilus.Properties.Resources.ObjectToScreenComponent;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("BB251367-5EC6-4E10-8D84-493F1252741C"); }
        }
    }
}
