/*
 * Grasshopper component with no inputs that, on each solve, reads the installed font families
 * through System.Drawing and sends their names as a text list on its only output.
 */
using Grasshopper.Kernel;
using Nautilus.Properties;
using System;
using System.Collections.Generic;
using System.Drawing.Text;

namespace Nautilus
{
    /// <summary>
    /// Lists the family names of all fonts installed on the machine.
    /// </summary>
    public class FontsComponent : GH_Component
    {
       
        /// <summary>
        /// Category "Nautilus" and subcategory "Text" set where the component appears on the
        /// Grasshopper toolbar.
        /// </summary>
        public FontsComponent()
          : base("Fonts Nautilus", "Fonts",
              "Outputs the list of installed fonts",
              "Nautilus", "Text")
        {
        }

        /// <summary>
        /// Nothing is registered, so the component takes no data and solves once per solution.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Output index 0 is what SetDataList targets in SolveInstance, so reordering outputs
            // needs that index changed.
            pManager.AddTextParameter("Fonts", "F", "Fonts installed", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {

            // InstalledFontCollection is queried on every solve, so fonts added while the program
            // runs appear after recomputation.
            InstalledFontCollection installedFontCollection = new InstalledFontCollection();


            List<string> fontFamilies = new List<string>();
            var list_names = installedFontCollection.Families;
            int lengths = list_names.Length;
            for (int i =0; i< lengths;i++)
            {
                // Only the family name is kept, one string per family.
                fontFamilies.Add(list_names[i].Name);
            }

             DA.SetDataList(0, fontFamilies);
        }

        protected override System.Drawing.Bitmap Icon => Resources.FontsComponent;

        /// <summary>
        /// Saved definitions find the component by this Guid, so changing it breaks them.
        /// </summary>
        public override Guid ComponentGuid => new Guid("C8BFD8C3-FD63-4A99-97B5-ED62C078AF88");
         
    }
}
