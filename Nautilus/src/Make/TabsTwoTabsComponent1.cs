/*
 * Creates a two-finger joint description from sheet thickness, finger length and two ratios, and
 * outputs it as one generic object. SolveInstance reads the four numbers by index and passes them
 * to the TabsTwo constructor. No geometry is produced in this component.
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
    public class TabsTwoTabsComponent1 : GH_Component
    {
        public TabsTwoTabsComponent1()
          : base("Two Finger Joint", "FJ2",
              "Make 2 and 3 Finger Joints along the edge, something like that https://fab.example/classes/week2.html",
              "Nautilus", "Make")
        {
        }

        public override GH_Exposure Exposure
        {
            get
            {
                // Same licence rule as the regular joint: hidden below an absolute level of 1,
                // otherwise placed in the fourth section.
                if (Math.Abs(SingletonLicence.Instance.GetLicenceLevel()) < 1)
                    return GH_Exposure.hidden;
                else
                    return GH_Exposure.quarternary;
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Thickness", "Th", "Sheet thickness", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("Length", "TL", "Finger lengths", GH_ParamAccess.item, 0.5);
            // The ratios are passed through as read. Any clamping to the stated range or
            // normalisation of the lengths is not performed in this component.
            pManager.AddNumberParameter("Ratio1", "R1", "Ratio of length [0.01, 0.5] ", GH_ParamAccess.item, 0.1);
            pManager.AddNumberParameter("Ratio2", "R2", "Ratio [0.01, 0.5], at the end all is normalized in order to have 2*R1+2*R2+R3=1, so if 2*R1+2*R2+Min(R1, R2) > 1, normalized to have   " , GH_ParamAccess.item, 0.2);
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

            double Ratio1 = 0.1;
            DA.GetData(2, ref Ratio1);
            double Ratio2 = 0.2;
            DA.GetData(3, ref Ratio2);

            // The constructor order is Ratio1, Ratio2, Length, Thickness, which differs from the
            // input order. All four are doubles, so a mix-up would still compile.
            TabsTwo fingerTwo = new TabsTwo(Ratio1, Ratio2, Length, Thickness);

            DA.SetData(0, fingerTwo);
        }

        /// <summary>
        /// Uses a dedicated icon resource rather than the generic one used by the slice components.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Resources.tabs_two;

        /// <summary>
        /// This GUID identifies saved instances of the component, so it must stay unchanged for
        /// existing definitions to load.
        /// </summary>
        public override Guid ComponentGuid => new Guid("FA6A9F4B-100F-4540-9D94-19AE420E1C14");
    }
}
