/*
 * Assigns a colour index to each face so that faces listed as related in an adjacency tree get
 * different colours where possible. The tree, seed, colour count, next-colour flag, autonomous
 * flag and try limit all go to TopologyTools.NColor. It returns a message and fills the per-face
 * indices, the number of colours used, and the faces that could not keep to the requested count.
 * While the colour-count input and the two flag inputs have nothing wired to them, InputTools
 * helpers are called for them before their values are read.
 */
using Grasshopper.Kernel;
using ELDEREX;
using System;
using System.Collections.Generic;

namespace Nautilus
{
    public class nColorComponent : GH_Component
    {
        /// <summary>
        /// Kept as fields rather than locals because the InputTools helpers take them by ref, and
        /// `this` can't be passed by ref.
        /// </summary>
        GH_Document GrasshopperDocument;
        IGH_Component Component;

        public nColorComponent()
          : base("nColor", "nColor",
              "Try to color each face with a color that is different from its neighbours ",
              "Nautilus", "Topology")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Branch i is read as the list of face indices related to face i.
            pManager.AddIntegerParameter("Face Faces topology", "FF", "Data Tree containing the relations between faces represented by index", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("Number of Colours", "Nc", "Number of Colours", GH_ParamAccess.item, 4);
            pManager.AddBooleanParameter("Next Random Color", "C", "If true next color is random, otherwise it is incremented", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Autonomous", "A", "If true autonomous algorithm", GH_ParamAccess.item, true);
            pManager.AddIntegerParameter("Number of tries", "Nt", "Number of Tries", GH_ParamAccess.item, 500);
            pManager.AddIntegerParameter("Seed", "S", "Seed", GH_ParamAccess.item, 1);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Index per face", "I", "Colour index per face, -1 if no colour found, colour begin at 0", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Number of used colours", "N", "Number of used colours", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Faces Index with problem", "F", "Problematic face indice where it is not possible to stick with the required number of colours", GH_ParamAccess.list);
            pManager.AddTextParameter("Message", "M", "Message", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Grasshopper.Kernel.Data.GH_Structure<Grasshopper.Kernel.Types.GH_Integer> FaceFaces;
            // The tree is read first. Without it, no helper is called and no output is set.
            if (!DA.GetDataTree(0, out FaceFaces))
                return;

            Component = this;
            GrasshopperDocument = OnPingDocument();

            int c = 4;
            int iIndex = 1; // Input are         iIndex = 1 for Nc - 2 <--> 10, iIndex = 2 for NextColorIsOneMore Boolean,, iIndex 3 for Autononmous mode, iIndex 4 for Limitiations, 5 for Seed

            // Each helper call is guarded by SourceCount == 0, so it happens only while that input
            // has no source. The current value of c, 4, is passed along.
            if (Component.Params.Input[iIndex].SourceCount == 0)
                InputTools.Slider(ref Component, ref GrasshopperDocument, iIndex, 11, 2, 10, 0, c);
            // Takes the input's value when there is one; otherwise c keeps 4.
            DA.GetData(1, ref c);

            bool nextIsOneMore = true;
            iIndex = 2;
            if (Component.Params.Input[iIndex].SourceCount == 0)
                InputTools.ToggleButton(ref Component, ref GrasshopperDocument, iIndex, 11, nextIsOneMore);
            DA.GetData(2, ref nextIsOneMore);

            bool autononmous_b = true;
            iIndex = 3;
            if (Component.Params.Input[iIndex].SourceCount == 0)
                InputTools.ToggleButton(ref Component, ref GrasshopperDocument, iIndex, 11, autononmous_b);
            DA.GetData(3, ref autononmous_b);

            // The limit and the seed get no helper call, and they keep 500 and 1 when their inputs
            // are empty.
            int limitations = 500;
            DA.GetData(4, ref limitations);

            int Seed = 1;
            DA.GetData(5, ref Seed);

            string msg = ""; List<int> indexPerFace; int Ncolours; List<int> problematicFaces;

            // FaceFaces is converted from the Grasshopper wrapper structure to DataTree<int>
            // before the call. NColor returns the message directly and hands back the three other
            // results through out parameters.
            msg = TopologyTools.NColor(GrasshopperTools.GH_Structure_Int_to_DataTree(FaceFaces, false), Seed, c, nextIsOneMore, autononmous_b, limitations, out indexPerFace, out Ncolours, out problematicFaces);

            // The outputs follow NColor's out parameters: per-face indices, colour count and
            // problem faces, with the returned message last.
            DA.SetDataList(0, indexPerFace);
            DA.SetData(1, Ncolours);
            DA.SetDataList(2, problematicFaces);
            DA.SetData(3, msg);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.nColorComponent;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("F0A56AD6-DECE-4995-9E17-2692DA914A21"); }
        }
    }
}
