/*
 * Writes the current Grasshopper document's input configuration to an XML file, and optionally a
 * PDF report, when the Save input is true. A ScriptInputs object is built from the document, the
 * configuration code, the special character and the use-character flag, and it writes both files.
 * With Auto Filename on and a saved document, the files go next to the .gh file under a
 * timestamped name without asking. Otherwise a save dialog runs through RhinoApp.InvokeOnUiThread,
 * and the PDF path is derived from the chosen XML path. The information list is kept in a field,
 * so it still shows the last save's messages on solves where Save is false.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;
using ELDEREX.Text;
using ELDEREX;

using Rhino.Geometry;
using System.Linq.Expressions;
using System.Windows.Forms;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;


namespace Nautilus
{
    public class SaveConfigrationComponent : GH_Component
    {

        /// <summary>
        /// Kept as fields because InputTools.Button takes the document and the component by ref,
        /// and `this` can't be passed by ref.
        /// </summary>
        GH_Document GrasshopperDocument;
        IGH_Component Component;
        /// <summary>
        /// Survives between solves and is replaced only when a save starts. The two path outputs,
        /// by contrast, are reset to empty on every solve.
        /// </summary>
        List<string> lst_informations;

        /// <summary>
        /// Initializes a new instance of the SaveConfigrationComponent class.
        /// </summary>
        public SaveConfigrationComponent()
          : base("Save configuration file", "SaveConf",
              "Save the script configuration to XML and/or PDF",
              "Nautilus", "Text")
        {
            lst_informations = new List<string>();
        }


        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Save Configuration", "S", "Save configuration in file", GH_ParamAccess.item, false);
            // Used both in file names and in the PDF title, "Configuration " followed by the code.
            pManager.AddTextParameter("Configuration Code", "ConfigCode", "Configuration Code, default ScriptConf", GH_ParamAccess.item, "ScriptConf");
            pManager.AddTextParameter("Special Character", "Special", "Special character to use or not use an input, by default #", GH_ParamAccess.item, "#");
            pManager.AddBooleanParameter("Use Character", "Use", "If true, special character must be in the name of component to save", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Save PDF", "PDF", "If true, also save a PDF report", GH_ParamAccess.item, true);
            // Has no effect on the target folder when the document has no file path. The dialog is
            // used then, pre-filled with the timestamped name.
            pManager.AddBooleanParameter("Auto Filename", "Auto", "If true, save automatically in GH file folder with timestamp YYYYMMDD_HHmmss", GH_ParamAccess.item, false);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Information", "I", "Information", GH_ParamAccess.list);
            pManager.AddTextParameter("Saved XML Path", "XML", "Path of saved XML file", GH_ParamAccess.item);
            pManager.AddTextParameter("Saved PDF Path", "PDF", "Path of saved PDF file", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            /************************ Inputs List ************************
             *  - Save (b_Save): Boolean
             *  - Configuration Code (configCode): String
             *  - Special Character (special_character): String
             *  - Use Character (is_special_characterData): Boolean
             *  - Save PDF (save_pdf): Boolean
             *  - Auto Filename (auto_filename): Boolean
             *************************************************************/

            Component = this;

            /*** Document ***/
            GrasshopperDocument = OnPingDocument();
            /****************/


            /*** Save Configuration ? ***/
            bool b_Save = false;
            int iIndex = 0;
            // InputTools.Button is called only while the Save input has no source connected.
            if (Component.Params.Input[iIndex].SourceCount == 0)
            {
                InputTools.Button(ref Component,ref GrasshopperDocument, iIndex, 11);
            }
            // Stays false unless the input reads true, and all file writing below depends on it.
            DA.GetData(iIndex, ref b_Save);
            /****************************/

            /*** Configuration Code ***/
            String configCode = "ScriptConf";
            DA.GetData(1, ref configCode);
            /*************************/

            /*** Special Character ***/
            String special_character = "#";
            DA.GetData(2, ref special_character);
            /********************/

            /*** Is Special Character ***/
            bool is_special_characterData = true;
            DA.GetData(3, ref is_special_characterData);
            /***********************/

            //Save PDF
            bool save_pdf = true;
            DA.GetData(4, ref save_pdf);

            //Auto Filename
            bool auto_filename = false;
            DA.GetData(5, ref auto_filename);

            // Output paths
            string savedXmlPath = string.Empty;
            string savedPdfPath = string.Empty;

            if (b_Save == true) {
                // A new list keeps messages from an earlier save apart from this one. If the
                // dialog is cancelled, the Information output comes out empty.
                lst_informations = new List<string>();

                DateTime now = DateTime.Now;
                // Uses the yyyyMMdd_HHmmss pattern. With the default code, the file base is that
                // stamp followed by "_ScriptConf".
                string timeStamp = now.ToString("yyyyMMdd_HHmmss");
                string gh_Path = GrasshopperDocument?.FilePath;
                // Null when the document has no file path, which sends the code to the dialog
                // branch.
                string targetDirectory = !string.IsNullOrEmpty(gh_Path) ? System.IO.Path.GetDirectoryName(gh_Path) : null;

                if (auto_filename && !string.IsNullOrEmpty(targetDirectory)) {
                    // Automatic periodic save
                    string fileNameBase = timeStamp + "_" + configCode;
                    savedXmlPath = System.IO.Path.Combine(targetDirectory, fileNameBase + ".xml");

                    // Built from the document at the moment of saving. One instance writes both
                    // the XML and the PDF.
                    ScriptInputs script = new ScriptInputs(GrasshopperDocument, configCode, special_character, is_special_characterData);
                    script.WriteXml(savedXmlPath);
                    lst_informations.Add("XML Auto Saved: " + savedXmlPath);

                    if (save_pdf) {
                        savedPdfPath = System.IO.Path.Combine(targetDirectory, fileNameBase + ".pdf");
                        // Both files share the timestamped base name and differ only in extension.
                        script.WritePdf(savedPdfPath, "Configuration " + configCode);
                        lst_informations.Add("PDF Auto Saved: " + savedPdfPath);
                    }
                } else {
                    // File picker with default filename containing date: YYYYMMDD_HHmmss_Config
                    Rhino.RhinoApp.InvokeOnUiThread(new Action(() => {
                        // When Auto is on but there is no document folder, the dialog still
                        // proposes the timestamped name. Otherwise it proposes output.xml.
                        string defaultFile = auto_filename ? timeStamp + "_" + configCode + ".xml" : "output.xml";
                        Eto.Forms.SaveFileDialog saveFileDialog =
                        new Eto.Forms.SaveFileDialog {
                            Title = "Save The Configuration in XML / PDF",
                            FileName = defaultFile
                        };
                        if (!string.IsNullOrEmpty(targetDirectory)) {
                            // Opens the dialog in the .gh file's folder when there is one.
                            saveFileDialog.Directory = new Uri(targetDirectory);
                        }
                        saveFileDialog.Filters.Add(new Eto.Forms.FileFilter("XML Files (*.xml)", new[] { ".xml" }));
                        saveFileDialog.Filters.Add(new Eto.Forms.FileFilter("All Files (*.*)", new[] { "*.*" }));

                        // If the dialog isn't confirmed with OK, nothing is written and
                        // savedXmlPath and savedPdfPath stay empty.
                        if (saveFileDialog.ShowDialog((Eto.Forms.Window)null) == Eto.Forms.DialogResult.Ok) {
                            savedXmlPath = saveFileDialog.FileName;

                            // Created only after a path is chosen, from the same inputs as in the
                            // auto branch.
                            ScriptInputs script = new ScriptInputs(GrasshopperDocument, configCode, special_character, is_special_characterData);
                            script.WriteXml(savedXmlPath);
                            lst_informations.Add("XML Saved: " + savedXmlPath);

                            if (save_pdf) {
                                try {
                                    // Puts the PDF beside the XML with the same name, so choosing
                                    // run.xml gives run.pdf.
                                    savedPdfPath = System.IO.Path.ChangeExtension(savedXmlPath, ".pdf");
                                    script.WritePdf(savedPdfPath, "Configuration " + configCode);
                                    lst_informations.Add("PDF Saved: " + savedPdfPath);
                                } catch (System.Exception ex) {
                                    // Prints the inner exception when there is one, otherwise the
                                    // exception itself, to the Rhino command line. The XML already
                                    // written is kept and the solve goes on.
                                    string err = ex.InnerException != null ? ex.InnerException.ToString() : ex.ToString();
                                    Rhino.RhinoApp.WriteLine("[QuestPDF Error] : " + err);
                                }
                            }
                        }
                    }));


                    // Focus back to Grasshopper
                    Grasshopper.Instances.ActiveCanvas.Focus();
                }

            }

            // Finally assign the information and the saved paths to the outputs.
            DA.SetDataList(0, lst_informations);
            // Both paths are empty strings when nothing was saved during this solve.
            DA.SetData(1, savedXmlPath);
            DA.SetData(2, savedPdfPath);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.configurationSAve;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("DBCC7249-0EEF-469D-9337-5C92B7548C29"); }
        }
    }
}
