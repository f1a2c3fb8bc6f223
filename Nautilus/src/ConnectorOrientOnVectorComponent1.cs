/*
 * Turns one user vector into a ConnectorOrientConstant, an orientation object that downstream
 * connector components can consume. SolveInstance reads the vector, builds the object and outputs
 * it with no other processing.
 */
using System;

using Grasshopper.Kernel;
using Rhino.Geometry;
using ELDEREX;
using ELDEREX.MakeSlice;

namespace Nautilus
{
    public class ConnectorOrientOnVectorComponent1 : GH_Component
    {
        public ConnectorOrientOnVectorComponent1()
          : base("Connector Orient On Vector", "Orient",
            "Orient a connector using a vector",
            "Nautilus", "Make")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.quinary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The X axis default means an unconnected input still yields a usable orientation
            // object.
            pManager.AddVectorParameter("Vector", "V", "Vector used to orient connector", GH_ParamAccess.item, Vector3d.XAxis);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Connector Orient", "Connector Orient", "Connector Orient object", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Vector3d vector = Vector3d.XAxis;
            DA.GetData(0, ref vector);
            // The vector is passed exactly as read; nothing here normalises it or checks its
            // length.
            ConnectorOrientConstant con = new ConnectorOrientConstant(vector);
            DA.SetData(0, con);
        }

        protected override System.Drawing.Bitmap Icon => Nautilus.Properties.Resources.NewComponent;

        public override Guid ComponentGuid => new Guid("AE501B90-C199-494B-90E0-9A60DA93E731");
    }
}
