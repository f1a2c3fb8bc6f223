/*
 * Opens a configuration from an XML file and applies it to the current Grasshopper document. When
 * input 0 is true, an Eto open-file dialog is shown inside RhinoApp.InvokeOnUiThread. If a file is
 * chosen, ELDEREX ScriptInputs reads the configuration named by input 1 from that file and applies
 * it to the document by GUID. The resulting messages and the file name are stored in fields and
 * written to the outputs on every solve, so they remain visible until another file is opened.
 * Input 0 gets an InputTools helper call while it is unwired.
 */
using System;
using rg = Rhino.Geometry;
using gh = Grasshopper;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel;
using Rhino.Geometry.Intersect;
using Grasshopper.Kernel.Types;
using static Rhino.UI.Controls.DropDownList;
using Eto.Forms;
using Nautilus.Properties;
using ELDEREX;
using Grasshopper.GUI;
using Grasshopper;
using System.Drawing;
using Grasshopper.Documentation;
using ELDEREX.Text;
using System.Collections.Generic;
using Rhino;

namespace Nautilus
{
    public class OpenConfigurationComponent1 : GH_Component
    {
        GH_Document GrasshopperDocument;
        IGH_Component Component;
        /// <summary>
        /// Both fields persist across solves; they change only when a file is confirmed in the
        /// dialog.
        /// </summary>
        List<string> lst_informations = new List<string>(); string FileNameRead = "";
        public OpenConfigurationComponent1()
          : base("Open configuration file", "OpenConf","Open Configuration and set it to the script",
              "Nautilus", "Text")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.quarternary ;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Open Configuration", "O", "Open configuation from XML file", GH_ParamAccess.item, false);
            pManager.AddTextParameter("Configuration Code", "ConfigCode", "Configuration Code, default ScriptConf", GH_ParamAccess.item, "ScriptConf");
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Errors", "E", "Errors components that wasn't found", GH_ParamAccess.list);
            pManager.AddTextParameter("File Name", "F", "File Name that was read", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Component = this;
            GrasshopperDocument = OnPingDocument();

            bool Open = false;
            int i = 0;
            // The helper runs only while input 0 has no source; the Open value is then read from
            // whatever is connected, or defaults to false.
            if (Component.Params.Input[i].SourceCount == 0) { InputTools.Button(ref Component, ref GrasshopperDocument, i, 11); }
            DA.GetData(i, ref Open);

            string configCode = "ScriptConf";
            // Selects which configuration inside the XML is read; when input 1 is empty it stays
            // "ScriptConf".
            DA.GetData(1, ref configCode);
            if (Open)
            {
                // The dialog runs inside a lambda passed to RhinoApp.InvokeOnUiThread; the lambda
                // is what writes the two fields.
                RhinoApp.InvokeOnUiThread(new Action(() =>
                {


                    var saveFileDialog = new Eto.Forms.OpenFileDialog
                    {
                        Title = "Open the Configuration of a ScripConf from an XML",
                        FileName = "input.xml"
                    };

                    // Add filters (optional)
                    saveFileDialog.Filters.Add(new Eto.Forms.FileFilter("Text Files (*.xml)", ".xml"));
                    saveFileDialog.Filters.Add(new Eto.Forms.FileFilter("All Files (*.*)", "*.*"));

                    // Cancelling leaves both fields as they were, so the outputs keep showing the
                    // previous file's results.
                    if (saveFileDialog.ShowDialog(null) == Eto.Forms.DialogResult.Ok)
                    {
                        DateTime dt = DateTime.Now;
                        lst_informations.Add("Date:" + dt.ToLongDateString() + " File=" + saveFileDialog.FileName);
                        FileNameRead = saveFileDialog.FileName;
                        ScriptInputs scriptInputs = new ScriptInputs("ScriptConf", "#", true);
                        scriptInputs.ReadXml(saveFileDialog.FileName, configCode);
                        List<string> informations = null;
                        // The document is passed by ref, and the messages come back through
                        // informations; that list then becomes the stored output list.
                        scriptInputs.SetInputsJustGuid(ref GrasshopperDocument, out informations);
                        lst_informations = informations;
                    }
                }));

                // Focus is requested back on the canvas after the dialog. If the first request
                // reports failure, the code waits 200 ms and tries once more.
                if (!Grasshopper.Instances.ActiveCanvas.Focus())
                {
                    System.Threading.Thread.Sleep(200);
                    Grasshopper.Instances.ActiveCanvas.Focus();

                }
            }

                // Runs whether or not Open was true, republishing the stored messages and file
                // name.
                DA.SetDataList(0, lst_informations);
            DA.SetData(1, FileNameRead);

        }
        
        protected override System.Drawing.Bitmap Icon => Resources.configurationOpen;
        public override Guid ComponentGuid => new Guid("27E10E61-1F92-4DF2-96AA-D11FE247C92E");
    }
}
