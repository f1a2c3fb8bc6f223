/*
 * Grasshopper component that shows the contents of the shared SingletonLog as a list of text
 * lines. Each solve stores the component and its document in fields and hands them to InputTools
 * for any unconnected input and for the output. If Clear is true it empties the log, then reads
 * the log back and sends every entry out.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Hints;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using ELDEREX;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Render;
using Rhino.Render.ChangeQueue;
using System;
using System.Drawing;

namespace Nautilus.Various
{
    public class LogComponent : GH_Component
    {
        /// <summary>
        /// Both fields are reset at the start of every solve and passed by reference to InputTools,
        /// so they only hold values once SolveInstance has run.
        /// </summary>
        private GH_Document GrasshopperDocument;
        private IGH_Component Component;
        private string[] logTexts;
        public LogComponent() : base("See Nautilus Log", "NautilusLog", "Update Nautilus Log Output", "Nautilus", "Various")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.septenary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Update", "Update", "Update Log", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Clear", "Clear", "Clear Log", GH_ParamAccess.item, true);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Log", "Log", "Log information", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Component = this;
            GrasshopperDocument = OnPingDocument();

            int updateIndex = 0;
            // InputTools.Button is only called for an input with no wired source, so an existing
            // connection is left in place.
            if (Component.Params.Input[updateIndex].SourceCount == 0)
            {
                InputTools.Button(ref Component, ref GrasshopperDocument, updateIndex, 11);
            }

            int clearIndex = 1;
            if (Component.Params.Input[clearIndex].SourceCount == 0)
            {
                InputTools.Button(ref Component, ref GrasshopperDocument, clearIndex, 11);
            }

            bool clear = false;
            DA.GetData(clearIndex, ref clear);
            // Clearing happens before GetLogs, so a true Clear value outputs the log as it stands
            // after clearing, not the entries just removed.
            if (clear)
            {
                ELDEREX.SingletonLog.Instance.Clear();
            }

            logTexts = ELDEREX.SingletonLog.Instance.GetLogs();

            DA.SetDataList(0, logTexts);
            InputTools.SetPanelToOutput(ref Component, ref GrasshopperDocument, 0);
        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.LogComponent;
        public override Guid ComponentGuid => new Guid("7F6D6AB1-DE61-4287-A317-BECDEA585858");
    }
}
