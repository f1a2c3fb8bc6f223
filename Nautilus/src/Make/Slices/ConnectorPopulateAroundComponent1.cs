/*
 * Builds a population model that places connectors around curves and outputs it as one generic
 * object. It takes a spacing distance, an offset ratio, a tolerance and a minimum and maximum
 * connector count. SolveInstance reads the five inputs by index and passes them unchanged to the
 * ConnectorPopulateAround constructor. No geometry is computed in this component.
 */
using Grasshopper.Kernel;
using ELDEREX;
using System;


namespace Nautilus.Make.Slices
{
    public class ConnectorPopulateAroundComponent1 : GH_Component
    {
        public ConnectorPopulateAroundComponent1()
          : base("Connectors Populate Around", "ConnectorAround",
              "Description",
              "Nautilus", "Make")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.quinary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The registration order gives the indices 0 to 4 that SolveInstance reads, with three
            // doubles followed by two integers.
            pManager.AddNumberParameter("Distance", "D", "Distance between connectors around the curves", GH_ParamAccess.item, 10);
            pManager.AddNumberParameter("OffsetRatio", "O", "OffsetRatio", GH_ParamAccess.item, 1.2);
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance", GH_ParamAccess.item, 0.01);
            pManager.AddIntegerParameter("Min", "M", "Min number of connector", GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter("Max", "M", "Max number of connector", GH_ParamAccess.item, 20);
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
            // Min and Max are read into int locals, so the two count inputs are handled as whole
            // numbers.
            int Min = 1;
            DA.GetData(3, ref Min);
            int Max = 10;
            DA.GetData(4, ref Max);


            // The arguments go in the order Distance, OffsetRatio, Tolerance, Min, Max, matching
            // the constructor's positional parameters.
            ELDEREX.MakeSlice.ConnectorPopulateAround c = new ELDEREX.MakeSlice.ConnectorPopulateAround(Distance, OffsetRatio, Tolerance, Min, Max);

            // The single output is the model object itself, so consumers receive it as generic
            // data and must cast it back.
            DA.SetData(0, c);
        }


        protected override System.Drawing.Bitmap Icon => Nautilus.Properties.Resources.NewComponent;

        public override Guid ComponentGuid => new Guid("A08C45D9-03F5-4246-BAD2-9F5540D04FD4");
    }
}
