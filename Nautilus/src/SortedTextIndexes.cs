using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;
using ELDEREX.Text;
using ELDEREX;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;

namespace Nautilus
{
    /// <summary>
    /// Sorts texts such as BACK_0 or STRIP_103 by the part before the separator, then by the
    /// trailing value. The order is also returned as indices into the input list.
    /// </summary>
    public class SortedTextIndexes : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the SortedTextIndexes class.
        /// </summary>
        public SortedTextIndexes()
          : base("Sort Text and Int", "SortTextInt",
              "Sort text that contains integer at the end",
              "Nautilus", "Text")
        {
        }


        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Texts", "Texts", "List of text containing text, underscore then integer like BACK_0, STRIP_103 ...", GH_ParamAccess.list);
            pManager.AddTextParameter("Separator", "Sep", "Separator default=_", GH_ParamAccess.item, "_");

        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Sorted Texts", "ST", "Sorted text", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Indexes", "Id", "Sorted indexes", GH_ParamAccess.list);


        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<string> texts = new List<string>();
            DA.GetDataList(0, texts);
            string separator = "_";
            DA.GetData(1, ref separator);

            // Sort by prefix then suffix
            List<int> sortedIndices = Enumerable.Range(0, texts.Count)
                .OrderBy(i => TextTools.GetSortKey(texts[i], separator).prefix)
                .ThenBy(i => TextTools.GetSortKey(texts[i], separator).value)
                .ToList();


            List<string> sortedTexts = new List<string>();
            // sortedTexts[k] is texts[sortedIndices[k]], so the Indexes output can reorder any
            // list that runs parallel to the input texts.
            foreach (int i in sortedIndices)
                sortedTexts.Add(texts[i]);

            DA.SetDataList(0, sortedTexts);
            DA.SetDataList(1, sortedIndices);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.sort_text_integer;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("473AA2FD-61BD-49CB-8035-D5809984609B"); }
        }
    }
}
