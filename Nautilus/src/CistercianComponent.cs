/*
 * Builds Cistercian-notation curves for an integer and outputs them as one list. The solve reads
 * an integer, a plane, a height, a thickness, an underline flag, two alignment codes and a
 * tolerance, then passes them all to ELDEREX.CistercianNumber.CistercianThickenedLinesExtended.
 * Before inputs 3 to 6 are read, an InputTools helper is called for each of them that has nothing
 * connected. This component and its document are passed to those helpers by ref through the two
 * fields.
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

namespace Nautilus
{
    public class CistercianComponent : GH_Component
    {
        /// <summary>
        /// Set at the start of every solve before any helper call, so they carry no state from one
        /// solve to the next; they exist so the helpers can take them by ref.
        /// </summary>
        GH_Document GrasshopperDocument;
        IGH_Component Component;
        public CistercianComponent()
          : base("Cistercian Notation", "Cistercian",
              "Output curves representing an integer with Cistercian notation, if integer is bigger than 9999 integer will be divided by group of 4 integers",
              "Nautilus", "Text")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Integer", "I", "Integer  [-2 147 483 647, 2 147 483 647]", GH_ParamAccess.item, 9999);
            pManager.AddPlaneParameter("Plane", "P", "Plane (hidden)", GH_ParamAccess.item, rg.Plane.WorldXY);
            // Hiding only stops the plane's preview; the plane is still read as input 1 and used
            // for placement.
            pManager.HideParameter(1);
            pManager.AddNumberParameter("Height", "H", "Height of Cistersian Characted without the underline, ]0, inf[", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Thickness", "T", "If 0 Cistersian will be made with lines", GH_ParamAccess.item, 0);

            pManager.AddBooleanParameter("Underline", "U", "if true, an underline will be added", GH_ParamAccess.item, true);
            pManager.AddIntegerParameter("Horizontal Alignmenent", "H", "0=Centered  1=Left 2=Right", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("Vertical Alignmenent", "V", "0=Centered  1=Top 2=Bottom" ,GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Tolerance", "tol", "Tolerance for the offset", GH_ParamAccess.item, 0.001);

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "C", "Integer with a Cistercian representation as curves", GH_ParamAccess.list);



        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Each local starts at the same value as its registered default, so a failed GetData
            // passes on that default.
            int I = 9999;
            DA.GetData(0, ref I);

            rg.Plane plane = rg.Plane.WorldXY;
            DA.GetData(1, ref plane);

            double height = 1;
            DA.GetData(2, ref height);

           
            // Must be assigned before the SourceCount checks below, because each helper call
            // receives both values by ref.
            Component = this;
            GrasshopperDocument = OnPingDocument();
            
            // The helper runs only while input 3 has no source; the value read on the next line
            // comes from whatever source input 3 has at that point, or from the default of 0.
            if (Component.Params.Input[3].SourceCount == 0) { InputTools.Slider(ref Component, ref GrasshopperDocument, 3, 11, 0, 0.1, 3, 0); }
            double thickness = 0;
            DA.GetData(3, ref thickness);
            bool Underline = true;
            if (Component.Params.Input[4].SourceCount == 0) { InputTools.ToggleButton(ref Component, ref GrasshopperDocument, 4, 11, Underline); }
            DA.GetData(4, ref Underline);

            int HorizontalAlignement = 0;
            if (Component.Params.Input[5].SourceCount == 0) { InputTools.SelectHorizontalAligment(ref Component, ref GrasshopperDocument, 5, 11); }
            DA.GetData(5, ref HorizontalAlignement);
            int VerticalAlignement = 0;
            if (Component.Params.Input[6].SourceCount == 0) { InputTools.SelectVerticalAligment(ref Component, ref GrasshopperDocument, 6, 11); }
            DA.GetData(6, ref VerticalAlignement);
            double tolerance = 0.001;
            DA.GetData(7, ref tolerance);

            // The argument order differs from the input order: the alignments come before
            // Underline, and thickness comes after it. Keep the call matched to the library
            // signature when adding inputs.
            DA.SetDataList(0, ELDEREX.CistercianNumber.CistercianThickenedLinesExtended(I, plane, height,  HorizontalAlignement, VerticalAlignement, Underline, thickness, tolerance));

        }
        
        protected override System.Drawing.Bitmap Icon => Resources.CistercianNumber;
        public override Guid ComponentGuid => new Guid("09F3C26F-8953-4026-B353-A678CFE06454");
    }


}
