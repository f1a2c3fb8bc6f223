/*
 * Builds a ConnectorPopulateArea model from a distance, an offset ratio and a tolerance and
 * outputs it as one generic object. SolveInstance reads the three inputs by index, with local
 * defaults matching the registered ones, and passes them straight to the constructor. No geometry
 * is produced here.
 */
using Grasshopper.Kernel;
using ELDEREX;
using System;


namespace Nautilus.Make.Slices
{
    public class ConnectorPopulateRadiusComponent1 : GH_Component
    {
        public ConnectorPopulateRadiusComponent1()
          : base("Connector Populate Radius", "ConnectorRadius",
              "Description",
              "Nautilus", "Make")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.quinary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // SolveInstance reads the three inputs by indices 0, 1 and 2, so reordering these
            // registrations changes which value lands in which local.
            pManager.AddNumberParameter("Distance", "D", "Distance between connectors", GH_ParamAccess.item, 10);
            pManager.AddNumberParameter("OffsetRatio", "O", "OffsetRatio", GH_ParamAccess.item, 1.2);
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance", GH_ParamAccess.item, 0.01);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Populate", "Pop", "Population model", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double Distance = 10;
            DA.GetData(0, ref Distance);
            double OffsetRatio = 1.2;
            DA.GetData(1, ref OffsetRatio);
            double Tolerance = 0.01;
            DA.GetData(2, ref Tolerance);

            // The constructor takes the values in the order Distance, OffsetRatio, Tolerance, all
            // doubles, so a swap here would still compile.
            ELDEREX.MakeSlice.ConnectorPopulateArea c = new ELDEREX.MakeSlice.ConnectorPopulateArea(Distance, OffsetRatio, Tolerance);

            // The model is output as it is for downstream components to cast and use.
            DA.SetData(0, c);
        }


        protected override System.Drawing.Bitmap Icon => Nautilus.Properties.Resources.NewComponent;

        public override Guid ComponentGuid => new Guid("65EB83FA-35C9-4E8A-BF4D-8B9566C7697F");
    }
}
