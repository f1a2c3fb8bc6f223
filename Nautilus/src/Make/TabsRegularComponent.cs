/*
 * Creates a regular finger joint description from sheet thickness, finger length and an
 * approximate width. It is output as one generic object of the kind the FingerObject input of the
 * angle component accepts. SolveInstance reads the three numbers by index and passes them to the
 * TabsRegular constructor. No geometry is made in this component.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using ELDEREX;
using Nautilus.Properties;

namespace Nautilus.Make
{
    public class TabsRegularComponent : GH_Component
    {
        public TabsRegularComponent()
          : base("Finger Joint", "FJRegular",
              "Make Finger Joints that are regular along the edges",
              "Nautilus", "Make")
        {
        }

        public override GH_Exposure Exposure
        {
            get
            {
                // The component is hidden while the absolute licence level is below 1; otherwise
                // it appears in the fourth section.
                if (Math.Abs(SingletonLicence.Instance.GetLicenceLevel()) < 1)
                    return GH_Exposure.hidden;
                else
                    return GH_Exposure.quarternary;
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Registration order fixes indices 0 to 2: Thickness, Length, Width.
            pManager.AddNumberParameter("Thickness", "Th", "Sheet thickness", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("Length", "TL", "Finger Joint length", GH_ParamAccess.item, 0.5);
            pManager.AddNumberParameter("Width", "TW", "Approximate  width", GH_ParamAccess.item, 2.0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("FingerObject", "Finger", "Instance of regular Finger Joint", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double Thickness = 1;
            DA.GetData(0, ref Thickness);
            double Length = 0.5;
            DA.GetData(1, ref Length);
            double Width = 2.0;
            DA.GetData(2, ref Width);

            // The constructor takes Width, Length, Thickness, the reverse of the input order, so
            // keep that mapping when editing either side.
            TabsRegular RegularJoint = new TabsRegular(Width, Length, Thickness);

            // The joint object itself is the output and carries no geometry until a consumer
            // applies it to edges.
            DA.SetData(0, RegularJoint);
        }

        protected override System.Drawing.Bitmap Icon => Resources.tabs_regular;

        public override Guid ComponentGuid => new Guid("719C4100-DD9F-4AF7-8438-7C058A1B78F7");
    }
}
