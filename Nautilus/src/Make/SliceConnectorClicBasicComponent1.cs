/*
 * Reads eleven numeric inputs, converts the two angle inputs from degrees to radians, and builds
 * two connector objects from the same values: a click-and-basic connector and a plain click
 * connector. The click-and-basic object fills the first four outputs: the object itself, its 2D
 * outline, its 3D solids and its hole outline. The click object supplies only a 2D outline, on the
 * last output. Inputs and outputs are both addressed by index, so the order in which they are
 * registered must match SolveInstance.
 */
using Grasshopper.Kernel;
using ELDEREX.Make;
using Nautilus.Properties;
using Rhino.Geometry;
using System;

namespace Nautilus.Make
{
    /// <summary>
    /// Emits a click-and-basic connector, plus a plain click connector outline for places that have
    /// a single connector.
    /// </summary>
    public class SliceConnectorClicBasicComponent1 : GH_Component
    {
        /// <summary>
        /// The base arguments are the name, nickname, description, tab ("Nautilus") and panel
        /// ("Make") under which the component appears.
        /// </summary>
        public SliceConnectorClicBasicComponent1()
                  : base("Connector Shape Click & Basic",
                              "ConnectorClic",
                              "Click and basic connector, one side click and the other just slide, it well suited to make shorter clickable connections",
                              "Nautilus", "Make")
        {
        }

        /// <summary>
        /// Places the component in the fifth section of its panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.quinary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Input indexes 0 to 10 are read with the same indexes in SolveInstance, so inserting
            // or reordering a parameter here shifts every GetData call.
            pManager.AddNumberParameter("Width", "Width", "Width", GH_ParamAccess.item, 6);
            pManager.AddNumberParameter("SlotWidth", "SlotWidth", "SlotWidth", GH_ParamAccess.item, 3);
            pManager.AddNumberParameter("Thickness", "Thickness", "Thickness", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("GripLateralMovement", "GripLateralMovement", "v", GH_ParamAccess.item, 0.5);
            pManager.AddNumberParameter("GripDepth", "GripDepth", "GripDepth", GH_ParamAccess.item, 4);
            pManager.AddNumberParameter("GripHeight", "GripHeight", "GripHeight", GH_ParamAccess.item, 1);
            // Both angles are entered in degrees and become radians only in SolveInstance; for
            // example, 20 degrees becomes about 0.349 radians.
            pManager.AddNumberParameter("GripAngle deg", "GripAngleDeg", "GripAngle °, Used to be able to insert in the sheet", GH_ParamAccess.item, 20);
            pManager.AddNumberParameter("GripUnderAngle deg", "GripUnderAngleDeg", "Grip angle that is used to handle some sheet thickness change", GH_ParamAccess.item, 5);
            pManager.AddNumberParameter("SheetThickness", "SheetThickness", "SheetThickness", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("SheetDistance", "SheetDistance", "SheetDistance", GH_ParamAccess.item, 100);
            pManager.AddNumberParameter("OffsetInSheet", "OffsetInSheet", "OffsetInSheet", GH_ParamAccess.item, 0.05);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Output indexes 0 to 5 must match the SetData calls in SolveInstance. Outputs 1, 4
            // and 5 share names and nicknames and are told apart only by position; output 4 is
            // never set.
            pManager.AddGenericParameter("Connector", "Connector", "Click and Basic connector", GH_ParamAccess.item);
            pManager.AddCurveParameter("Connector 2D", "C 2D", " Connector Click & Basic in 2D", GH_ParamAccess.list);
            pManager.AddBrepParameter("Connector 3D", "C 3D", " Connector in 3D", GH_ParamAccess.list);
            pManager.AddCurveParameter("Hole 2D", "H 2D", " Hole in 2D", GH_ParamAccess.list);
            pManager.AddCurveParameter("Connector 2D", "C 2D", " Connector Click & Basic in 2D", GH_ParamAccess.list);
            pManager.AddCurveParameter("Connector 2D", "C 2D", " Connector Click in 2D, to be used on place where there is juts one connector", GH_ParamAccess.list);

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Each value assigned before its GetData call survives only if that call fetches
            // nothing. Otherwise the input's data, or its registered default, replaces it.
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
            // The angles are converted from degrees to radians in place, as in the click
            // component. The converted values feed both connectors.
            GripAngleDeg *= (Math.PI / 180);
            double GripUnderAngleDeg = 5;
            DA.GetData(7, ref GripUnderAngleDeg);
            GripUnderAngleDeg *= (Math.PI / 180);
            double SheetThickness = 1;
            DA.GetData(8, ref SheetThickness);
            double SheetDistance = 20;
            DA.GetData(9, ref SheetDistance);
            double OffsetInSheet = 0.05;
            DA.GetData(10, ref OffsetInSheet);

            // Both connectors take identical parameters, so their shapes stay consistent for mixed
            // use.
            ELDEREX.Make.SliceConnectorClickpAndBasic connectorVersion = new ELDEREX.Make.SliceConnectorClickpAndBasic(Width, SlotWidth, Thickness, GripLateralMovement, GripDepth, GripHeight, GripAngleDeg, GripUnderAngleDeg, SheetThickness, SheetDistance, OffsetInSheet);
            // The plain click connector is built only to provide the single-connector outline on
            // output 5.
            ELDEREX.Make.SliceConnectorClick connector = new ELDEREX.Make.SliceConnectorClick(Width, SlotWidth, Thickness, GripLateralMovement, GripDepth, GripHeight, GripAngleDeg, GripUnderAngleDeg, SheetThickness, SheetDistance, OffsetInSheet);

            // The whole connector object goes out through the generic output, so downstream
            // components can query it directly.
            DA.SetData(0, connectorVersion);
            DA.SetDataList(1, connectorVersion.GetCurve2D());
            // The 3D solids are always built on the world XY plane, so any placement elsewhere has
            // to happen downstream.
            DA.SetDataList(2, connectorVersion.GetObject3D(Plane.WorldXY));
            DA.SetDataList(3, connectorVersion.GetHole2D());
            // Index 4 is skipped here, so that output stays empty.
            DA.SetDataList(5, connector.GetCurve2D());
        }

        protected override System.Drawing.Bitmap Icon => Resources.NewComponent;

        /// <summary>
        /// Grasshopper uses this fixed GUID to match saved definitions to this component, so
        /// changing it would stop existing files from finding it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("BAF94019-35A0-47B2-A5FA-926564F8A9BF");
    }
}
