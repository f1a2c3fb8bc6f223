using System.Collections.Generic;
using System;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel;
using System.Xml;

using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.NodeInCode;
using Rhino;
using GH_IO.Types;
using System.IO;
using System.Runtime.CompilerServices;
using System.Drawing;
using Plankton;
using System.Windows.Forms;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry.Collections;
using System.Linq;
using Grasshopper.Kernel.Expressions;
using Grasshopper.Kernel.Geometry;
using Grasshopper.Rhinoceros;
using Rhino.Render;
using System.Xml.Serialization;
using Rhino.PlugIns;
using Rhino.FileIO;

namespace ELDEREX.Text
{
    /// <summary>
    /// Captures the sliders, panels, toggles and value lists of a Grasshopper document, matched by
    /// instance Guid, and writes them to XML or a PDF report.
    /// </summary>
    public class ScriptInputs
    {
        public List<GhDataSerialize> lst_datas;
        public string FileName;
        public string ConfigurationName;
        public string SpecialCharacter;
        public bool IsSpecialCharacterInData;

        public ScriptInputs(string arg_configuratonName = "ScriptConf", string arg_specialCharacter = "#", bool arg_IsSpecialCharacterInData = true)
        {
            ConfigurationName = arg_configuratonName;
            SpecialCharacter = arg_specialCharacter;
            IsSpecialCharacterInData = arg_IsSpecialCharacterInData;
        }
        public ScriptInputs(GH_Document GrasshopperDocument, string arg_configuratonName = "ScriptConf", string arg_specialCharacter = "#", bool arg_IsSpecialCharacterInData = true)
        {
            ConfigurationName = arg_configuratonName;
            SpecialCharacter = arg_specialCharacter;
            IsSpecialCharacterInData = arg_IsSpecialCharacterInData;
            ReadGrasshopperDocument(GrasshopperDocument);
        }
        public void ReadGrasshopperFile(string arg_fileName)
        {
            GH_DocumentIO docIO = new GH_DocumentIO();
            docIO.Open(arg_fileName);
            ReadGrasshopperDocument(docIO.Document);
        }

        /// <summary>
        /// Every entry whose Guid matches no active object, or whose Set returns false, is reported
        /// in the error list instead of throwing. Matched objects are selected even when Set fails.
        /// </summary>
        public void SetInputsJustGuid(ref GH_Document GrasshopperDocument, out List<string> arg_lst_errors)
        {
            arg_lst_errors = new List<string>() ;
            // let's go the other direction, taking down the xml file and applying it to the inputs in the sketch
            var lst_activeObjects = GrasshopperDocument.ActiveObjects();
            // lst_datas must be filled first by ReadXml or ReadGrasshopperDocument, otherwise this
            // throws on null.
            foreach (var k in this.lst_datas)
            {
                // Find the GH object with same guid as the serialized GhData
                bool bSetInput = false;
                foreach (var ghobj in lst_activeObjects)
                {
                    if (k.Guid == ghobj.InstanceGuid)
                    {
                        bSetInput = k.Set(ghobj);
                        ghobj.Attributes.Selected = true;
                        break;
                    }
                }
                if (!bSetInput)
                {
                    var str_err = "Input for " + k.ToString() + " not set";
                    arg_lst_errors.Add(str_err);
                }
            }
      
        }
        public void SelectComponents(ref GH_Document GrasshopperDocument)
        {
            var lst_activeObjects = GrasshopperDocument.ActiveObjects();
            foreach (var k in lst_datas)
            {
                // Find the GH object with same guid as the serialized GhData
                
                foreach (var ghobj in lst_activeObjects)
                {
                    if (k.Guid == ghobj.InstanceGuid)
                    {
                        ghobj.Attributes.Selected = true;
                        break;
                    }
                }

            }
            
        }

        public void ReadGrasshopperDocument(GH_Document GrasshopperDocument)
        {
            List<IGH_ActiveObject> lst_activeObjects = GrasshopperDocument.ActiveObjects();
            lst_datas = new List<GhDataSerialize>();
            foreach (var obj in lst_activeObjects)
            {
                // The exact type is compared, so subclasses of these controls are skipped. Entries
                // that report IsValid false are dropped.
                if (obj.GetType() == typeof(GH_NumberSlider))
                {
                    GhDataSerializeSlider ghs = new GhDataSerializeSlider(obj, SpecialCharacter, IsSpecialCharacterInData);
                    if (ghs.IsValid) lst_datas.Add(ghs);
                }
                if (obj.GetType() == typeof(GH_Panel))
                {
                    GhDataSerializePanel ghs = new GhDataSerializePanel(obj, SpecialCharacter, IsSpecialCharacterInData);
                    if (ghs.IsValid) lst_datas.Add(ghs);
                }
                if (obj.GetType() == typeof(GH_BooleanToggle))
                {
                    GhDataSerializeToggle ghs = new GhDataSerializeToggle(obj, SpecialCharacter, IsSpecialCharacterInData);
                    if (ghs.IsValid) lst_datas.Add(ghs);
                }
                if (obj.GetType() == typeof(GH_ValueList))
                {
                    GhDataSerializeList ghs = new GhDataSerializeList(obj, SpecialCharacter, IsSpecialCharacterInData);
                    if (ghs.IsValid) lst_datas.Add(ghs);
                }
            }
        }
        /// <summary>
        /// The root element takes the name from ConfigurationName, so ReadXml needs the same name
        /// as arg_configCode to find the entries.
        /// </summary>
        public void WriteXml(string arg_filename)
        {
            XmlDocument doc = new XmlDocument();

            // Create an XML declaration.
            XmlDeclaration xmldecl;
            xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", "no");

            // Add the new node to the document.
            doc.AppendChild(xmldecl);
            XmlNode comment = doc.CreateComment("File configuration : Author Sample Author author@mail.example");
            XmlNode rootNode = doc.CreateElement(ConfigurationName);
            doc.AppendChild(rootNode);
            rootNode.AppendChild(comment);
            // sort elemnts according to PointF.Y
            // new array of Y
            float[] arrayY = new float[lst_datas.Count];
            for (int i = 0; i < lst_datas.Count; i++)
                arrayY[i] = lst_datas[i].PointF.Y;

            // Array.Sort reorders sortedDatas together with the Y keys, so elements come out
            // ordered by canvas Y. lst_datas keeps its order.
            GhDataSerialize[] sortedDatas = lst_datas.ToArray();
            Array.Sort(arrayY, sortedDatas);

            foreach (var k in sortedDatas)
            {
                k.WriteXml(doc, ref rootNode);
            }

            doc.Save(arg_filename);
        }

        public void ReadXml(string arg_filename, string arg_configCode="ScriptConf")
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(arg_filename);

            // Only direct children of the root are read, and an element with an unknown name is
            // ignored without an error.
            XmlNodeList elemList = doc.SelectNodes("/" + arg_configCode + "/*");

            lst_datas = new List<GhDataSerialize>();
            foreach (XmlNode node in elemList)
            {
                if (node.Name.Equals("panel", StringComparison.InvariantCultureIgnoreCase))
                    lst_datas.Add(new GhDataSerializePanel(node));
                if (node.Name.Equals("toggle", StringComparison.InvariantCultureIgnoreCase))
                    lst_datas.Add(new GhDataSerializeToggle(node));
                if (node.Name.Equals("slider", StringComparison.InvariantCultureIgnoreCase))
                    lst_datas.Add(new GhDataSerializeSlider(node));
                if (node.Name.Equals("list", StringComparison.InvariantCultureIgnoreCase))
                    lst_datas.Add(new GhDataSerializeList(node));
            }
        }

        /// <summary>
        /// Does nothing for a null or empty path. Any failure is logged and thrown again as
        /// InvalidOperationException.
        /// </summary>
        public void WritePdf(string filePath, string title = "Configuration Report")
        {
            if (string.IsNullOrEmpty(filePath)) return;

            try
            {
                // 1. Create FilePdf instance using Rhino.FileIO
                FilePdf pdfDoc = FilePdf.Create();

                if (pdfDoc == null)
                {
                    throw new InvalidOperationException("Failed to initialize Rhino FilePdf instance.");
                }

                // 2. Setup Fonts using Rhino.DocObjects.Font natively
                Rhino.DocObjects.Font titleFont = new Rhino.DocObjects.Font("Arial", Rhino.DocObjects.Font.FontWeight.Heavy, Rhino.DocObjects.Font.FontStyle.Upright, false, false);
                Rhino.DocObjects.Font tableHeaderFont = new Rhino.DocObjects.Font("Arial", Rhino.DocObjects.Font.FontWeight.Medium, Rhino.DocObjects.Font.FontStyle.Upright, false, false);
                Rhino.DocObjects.Font tableTextFont = new Rhino.DocObjects.Font("Arial", Rhino.DocObjects.Font.FontWeight.Normal, Rhino.DocObjects.Font.FontStyle.Upright, false, false);

                // 3. Define page properties (A4 Size: 595 x 842 points)
                int pageWidth = 595;
                int pageHeight = 842;
                int margin = 40;

                // Column grid positional coordinates
                int col1X = margin;
                int col2X = margin + 220;
                int col3X = margin + 340;

                // Start tracking Y cursor from the top
                float cursorY = pageHeight - margin;

                // Add the first page
                int currentPage = pdfDoc.AddPage(pageWidth, pageHeight, 72);

                // ==========================================
                // DRAW HEADER & TITLE
                // ==========================================
                pdfDoc.DrawText(currentPage, title, margin, cursorY, 16.0f, titleFont, Color.Navy, Color.Transparent, 0f, 0f, TextHorizontalAlignment.Left, TextVerticalAlignment.Top);

                // Move cursor down for info subtitle
                cursorY -= 22;

                string subtitle = $"Configuration Code: {this.ConfigurationName}  |  Generated: {DateTime.Now:yyyy-MM-dd HH:mm:ss}";
                pdfDoc.DrawText(currentPage, subtitle, margin, cursorY, 9.0f, tableTextFont, Color.DimGray, Color.Transparent, 0f, 0f, TextHorizontalAlignment.Left, TextVerticalAlignment.Top);

                // Move cursor down for divider line
                cursorY -= 18;
                pdfDoc.DrawLine(currentPage, new PointF(margin, cursorY), new PointF(pageWidth - margin, cursorY), Color.LightGray, 1.0f);

                // ==========================================
                // DRAW TABLE HEADER ROW
                // ==========================================
                cursorY -= 20;
                pdfDoc.DrawText(currentPage, "Parameter Name", col1X, cursorY, 10.0f, tableHeaderFont, Color.Black, Color.Transparent, 0f, 0f, TextHorizontalAlignment.Left, TextVerticalAlignment.Top);
                pdfDoc.DrawText(currentPage, "Type", col2X, cursorY, 10.0f, tableHeaderFont, Color.DarkSlateGray, Color.Transparent, 0f, 0f, TextHorizontalAlignment.Left, TextVerticalAlignment.Top);
                pdfDoc.DrawText(currentPage, "Value / Content", col3X, cursorY, 10.0f, tableHeaderFont, Color.Black, Color.Transparent, 0f, 0f, TextHorizontalAlignment.Left, TextVerticalAlignment.Top);

                // Header underline
                cursorY -= 14;
                pdfDoc.DrawLine(currentPage, new PointF(margin, cursorY), new PointF(pageWidth - margin, cursorY), Color.Gray, 0.8f);

                // ==========================================
                // DRAW CONFIGURATION TABLE DATA
                // ==========================================
                cursorY -= 16;

                if (this.lst_datas != null && this.lst_datas.Count > 0)
                {
                    // Sort data elements matching XML view layout by Y coordinate
                    GhDataSerialize[] sortedDatas = this.lst_datas.ToArray();
                    float[] arrayY = new float[sortedDatas.Length];
                    for (int i = 0; i < sortedDatas.Length; i++)
                        arrayY[i] = sortedDatas[i].PointF.Y;

                    // Uses the same Y sort as WriteXml, so the report rows follow the XML order.
                    Array.Sort(arrayY, sortedDatas);

                    foreach (var k in sortedDatas)
                    {
                        // Check if we reach page bottom margin to add a new page
                        if (cursorY < margin + 30)
                        {
                            currentPage = pdfDoc.AddPage(pageWidth, pageHeight, 72);
                            cursorY = pageHeight - margin;
                        }

                        // Extract descriptive properties
                        string paramName = !string.IsNullOrEmpty(k.Name) ? k.Name : k.Type;
                        if (string.IsNullOrEmpty(paramName)) paramName = "Unnamed Input";

                        // For example GhDataSerializeSlider shows as Slider in the Type column.
                        string paramType = k.GetType().Name.Replace("GhDataSerialize", "");
                        string paramValue = k.ToString();

                        // Write the row
                        pdfDoc.DrawText(currentPage, paramName, col1X, cursorY, 9.0f, tableTextFont, Color.Black, Color.Transparent, 0f, 0f, TextHorizontalAlignment.Left, TextVerticalAlignment.Top);
                        pdfDoc.DrawText(currentPage, paramType, col2X, cursorY, 8.5f, tableTextFont, Color.DimGray, Color.Transparent, 0f, 0f, TextHorizontalAlignment.Left, TextVerticalAlignment.Top);
                        pdfDoc.DrawText(currentPage, paramValue, col3X, cursorY, 9.0f, tableTextFont, Color.DarkBlue, Color.Transparent, 0f, 0f, TextHorizontalAlignment.Left, TextVerticalAlignment.Top);

                        cursorY -= 16; // Move down row step size
                    }
                }
                else
                {
                    pdfDoc.DrawText(currentPage, "No configuration inputs found.", margin, cursorY, 9.0f, tableTextFont, Color.Red, Color.Transparent, 0f, 0f, TextHorizontalAlignment.Left, TextVerticalAlignment.Top);
                }

                pdfDoc.Write(filePath);
            }
            catch (Exception ex)
            {
                SingletonLog.Instance.AddLog("ScriptINputs:writepdf Error writing PDF file with Rhino.FileIO.FilePdf: " + ex.Message);
                throw new InvalidOperationException("Error writing PDF file with Rhino.FileIO.FilePdf: " + ex.Message, ex);
            }
        }
    }
    
}
