using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using Grasshopper.Kernel;
using Rhino.Geometry;


using Grasshopper.Kernel.Parameters;
using Grasshopper.Plugin;
using ELDEREX;
using System.Drawing;


using ELDEREX.Make;


namespace Nautilus.Make
{
    /// <summary>
    /// GH_Component that builds a rectangular-section SliceConnectorBasic from numeric inputs and
    /// previews its 2D curve, 3D solid and 2D hole.
    /// </summary>
    public class SliceConnectorBasicComponent : GH_Component
    {

        public SliceConnectorBasicComponent()
         : base("Connector Shape Basic", "ConnectorBasic",
               "Basic slice connector, rectangle section",
               "Nautilus", "Make")
        {

        }

        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.quinary;
            }
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Width", "Width", "Width", GH_ParamAccess.item, 6);//0
            pManager.AddNumberParameter("SlotWidth", "SlotWidth", "SlotWidth", GH_ParamAccess.item, 3);//1
            pManager.AddNumberParameter("Thickness", "Thickness", "Thickness", GH_ParamAccess.item, 1);//2
            pManager.AddNumberParameter("SheetThickness", "SheetThickness", "SheetThickness", GH_ParamAccess.item, 1);//3
            pManager.AddNumberParameter("SheetDistance", "SheetDistance", "SheetDistance", GH_ParamAccess.item, 100);//4
            pManager.AddNumberParameter("OffsetInSheet", "OffsetInSheet", "OffsetInSheet", GH_ParamAccess.item, .05);//5

        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Output 0 carries the connector object itself, which ConnectedSlices reads as its
            // Connector input.
            pManager.AddGenericParameter("Connector", "Connector", "Clic connector", GH_ParamAccess.item);//0
            pManager.AddCurveParameter("Connector 2D", "C 2D", " Connector in 2D", GH_ParamAccess.list);//1
            pManager.AddBrepParameter("Connector 3D", "C 3D", " Connector in 3D", GH_ParamAccess.list);//2
            pManager.AddCurveParameter("Hole 2D", "H 2D", " Hole in 2D", GH_ParamAccess.list);//3
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double width = 6;
            DA.GetData(0, ref width);
            double slotWidth = 3;
            DA.GetData(1, ref slotWidth);
            double thickness = 1;
            DA.GetData(2, ref thickness);
            double sheetThickness = 1;
            DA.GetData(3, ref sheetThickness);
            // This fallback of 20 differs from the registered default of 100, but since the
            // parameter has a default the registered value is the one normally read.
            double sheetDistance = 20;
            DA.GetData(4, ref sheetDistance);
            double offsetInSheet = .05;
            DA.GetData(5, ref offsetInSheet);



            SliceConnectorBasic sc = new SliceConnectorBasic(width, slotWidth, thickness, sheetThickness, sheetDistance, offsetInSheet);
            DA.SetData(0, sc);

            DA.SetDataList(1, sc.GetCurve2D());
            // The 3D preview is placed on World XY; ConnectedSlices places it on each hole plane
            // instead.
            DA.SetDataList(2, sc.GetObject3D(Rhino.Geometry.Plane.WorldXY));
            DA.SetDataList(3, sc.GetHole2D());
        }


        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {

                return Nautilus.Properties.Resources.NewComponent;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("059EDB54-78EC-49C8-B30E-D88CCD3D5C31"); }
        }
    }

}
