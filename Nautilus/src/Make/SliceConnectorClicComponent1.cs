/*
 * Builds a click-fit connector between parallel slices from eleven numeric inputs and outputs it
 * in four forms. SolveInstance reads each input by index in registration order, converts the two
 * angle inputs from degrees to radians, and passes all values by position to the
 * SliceConnectorClick constructor. That one connector object is output as it is. It is also
 * queried for its 2D outline, its 3D solids placed on the world XY plane, and the 2D hole to cut
 * in the sheet.
 */
using Grasshopper.Kernel;
using Nautilus.Properties;
using Rhino;
using Rhino.Geometry;
using System;


namespace Nautilus.Make
{
    public class SliceConnectorClicComponent1 : GH_Component
    {
        public SliceConnectorClicComponent1()
          : base("Connector Shape Click", "Click",
              "Click connector between slices",
              "Nautilus", "Make")
        {
        }

        /// <summary>
        /// Places the component in the fifth section of the Make panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.quinary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Input indices 0 to 10 follow this registration order, and SolveInstance reads them
            // by those indices, so inserting or reordering a parameter here shifts every GetData
            // call below.
            pManager.AddNumberParameter("Width", "Width", "Width", GH_ParamAccess.item, 6);
            pManager.AddNumberParameter("SlotWidth", "SlotWidth", "SlotWidth", GH_ParamAccess.item, 3);
            pManager.AddNumberParameter("Thickness", "Thickness", "Thickness", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("GripLateralMovement", "GripLateralMovement", "v", GH_ParamAccess.item, 0.5);
            pManager.AddNumberParameter("GripDepth", "GripDepth", "GripDepth", GH_ParamAccess.item, 4);
            pManager.AddNumberParameter("GripHeight", "GripHeight", "GripHeight", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("GripAngle deg", "GripAngleDeg", "GripAngle °, Used to be able to insert in the sheet", GH_ParamAccess.item, 20);
            pManager.AddNumberParameter("GripUnderAngle deg", "GripUnderAngleDeg", "Grip angle that is used to handle some sheet thickness change", GH_ParamAccess.item, 5);
            pManager.AddNumberParameter("SheetThickness", "SheetThickness", "SheetThickness", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("SheetDistance", "SheetDistance", "SheetDistance", GH_ParamAccess.item, 100);
            pManager.AddNumberParameter("OffsetInSheet", "OffsetInSheet", "OffsetInSheet", GH_ParamAccess.item, 0.05);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Output 0 carries the whole connector object for reuse downstream, while outputs 1 to
            // 3 are lists derived from it.
            pManager.AddGenericParameter("Connector", "Connector", "Clic connector", GH_ParamAccess.item);
            pManager.AddCurveParameter("Connector 2D", "C 2D", " Connector in 2D", GH_ParamAccess.list);
            pManager.AddBrepParameter("Connector 3D", "C 3D", " Connector in 3D", GH_ParamAccess.list);
            pManager.AddCurveParameter("Hole 2D", "H 2D", " Hole in 2D", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double Width = 6.0;
            DA.GetData(0, ref Width);
            double SlotWidth = 3;
            DA.GetData(1, ref SlotWidth);
            double Thickness = 1;
            DA.GetData(2, ref Thickness);
            double GripLateralMovement = 0.5;
            DA.GetData(3, ref GripLateralMovement);
            double GripDepth = 5;
            DA.GetData(4, ref GripDepth);
            double GripHeight = 1.0;
            DA.GetData(5, ref GripHeight);
            double GripAngleDeg = 20;
            DA.GetData(6, ref GripAngleDeg);
            // Converts to radians in place, despite the name; with the 20 degree default the
            // constructor receives 20 × π/180 ≈ 0.349.
            GripAngleDeg *= (Math.PI / 180);
            double GripUnderAngleDeg = 5;
            DA.GetData(7, ref GripUnderAngleDeg);
            // Same conversion as above: the 5 degree default becomes about 0.0873 radians.
            GripUnderAngleDeg *= (Math.PI / 180);
            double SheetThickness = 1;
            DA.GetData(8, ref SheetThickness);
            double SheetDistance = 20;
            DA.GetData(9, ref SheetDistance);
            double OffsetInSheet = 0.05;
            DA.GetData(10, ref OffsetInSheet);

            // All eleven arguments are doubles, so the order must match the constructor's
            // parameter order exactly; a swap would compile without error.
            ELDEREX.Make.SliceConnectorClick connector = new ELDEREX.Make.SliceConnectorClick(Width, SlotWidth, Thickness, GripLateralMovement, GripDepth, GripHeight, GripAngleDeg, GripUnderAngleDeg, SheetThickness, SheetDistance, OffsetInSheet);

            DA.SetData(0, connector);
            DA.SetDataList(1, connector.GetCurve2D());
            // The 3D breps are built on Plane.WorldXY, so they sit at a fixed world position
            // rather than on any particular slice.
            DA.SetDataList(2, connector.GetObject3D(Plane.WorldXY));
            DA.SetDataList(3, connector.GetHole2D());
        }

        protected override System.Drawing.Bitmap Icon => Resources.NewComponent;

        /// <summary>
        /// Grasshopper identifies saved instances of this component by this GUID, so changing it
        /// breaks existing definitions that use it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("9073F57C-7B8D-418A-90D2-03039E09363A");
    }
}
