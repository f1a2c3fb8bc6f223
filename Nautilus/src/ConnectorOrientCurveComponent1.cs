/*
 * Wraps one rotation angle, entered in degrees, into a ConnectorOrientCurve object that other
 * connector components can take as their orientation input. SolveInstance reads the angle,
 * converts it to radians and outputs the object with no other processing.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;
using ELDEREX;
using ELDEREX.MakeSlice;
using Grasshopper.Kernel.Geometry;

namespace Nautilus
{
    public class ConnectorOrientCurveComponent1 : GH_Component
    {
        public ConnectorOrientCurveComponent1()
            : base("Connector Orient Curve", "OrientOnCurve",
                "Description",
                "Nautilus", "Make")
        {
        }

        /// <summary>
        /// Places the component in the fifth toolbar group of the Make panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.quinary;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Defaults to 90 degrees, so an unconnected input still yields a quarter-turn
            // orientation.
            pManager.AddNumberParameter("Angle Deg", "Adeg", "Angle of rotation in degree", GH_ParamAccess.item, 90);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Connector Orient", "Connector Orient", "Connector Orient object", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double angledeg = 90;
            DA.GetData(0, ref angledeg);
            // Converts degrees to radians: 90 gives 90 * π / 180 ≈ 1.5708, which is the value
            // ConnectorOrientCurve receives.
            double angle = angledeg * Math.PI / 180;
            ConnectorOrientCurve con = new ConnectorOrientCurve(angle);
            DA.SetData(0, con);
        }
        protected override System.Drawing.Bitmap Icon => Nautilus.Properties.Resources.NewComponent;

        public override Guid ComponentGuid => new Guid("642419A1-B950-47CB-8BAF-5EA9088EEC11");
        
    }
}
