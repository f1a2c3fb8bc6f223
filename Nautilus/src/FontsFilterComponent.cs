/*
 * Outputs the name of every installed font family, and a second list holding the families whose
 * names contain any of the filter words, ignoring case. Each family appears in the filtered list
 * at most once and keeps the order of the installed collection.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Nautilus.Properties;
using System;
using System.Collections.Generic;
using System.Drawing.Text;

namespace Nautilus
{
    public class FontsFilterComponent : Grasshopper.Kernel.GH_Component
    {

        public FontsFilterComponent()
          : base("Fonts Filter Nautilus", "Fonts",
              "Outputs the list of installed fonts filtered using KeyWords here for Single Line Font (MecSof, RhSS, SLF), if you have others keywords please send them to me",
              "Nautilus", "Text")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Filter", "Fl", "Filter", GH_ParamAccess.list,new List<string>() { "MecSoft", "RhSS", "SLF" ,"Skinny"}); 
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Fonts", "allF", "Fonts installed", GH_ParamAccess.list);
            pManager.AddTextParameter("Fonts Filtered", "filF", "Fonts filtered with Filter (single line fonts)", GH_ParamAccess.list);
        }

        protected override void SolveInstance(Grasshopper.Kernel.IGH_DataAccess DA)
        {
            // If input 0 yields nothing, the list stays empty, the inner loop never runs and the
            // filtered output is empty.
            List<string> filters = new List<string>();
           DA.GetDataList(0,filters);

            
            InstalledFontCollection installedFontCollection = new InstalledFontCollection();
            

            List<string> fontFamilies = new List<string>();
            var list_names = installedFontCollection.Families;
            int lengths = list_names.Length;
            // Copies the family names in collection order, so the first output lists every
            // installed family.
            for (int i = 0; i < lengths; i++)
            {
                fontFamilies.Add(list_names[i].Name);
            }

           
            List<string> fontFamilies2 = new List<string>();
            foreach (var item in fontFamilies)
            {
                foreach(var Fl in filters)
                {
                    // This is a substring test, not a whole-word test. "slf" matches a family
                    // named "MySLFont", and an empty filter string matches every family because
                    // IndexOf returns 0 for it. The break stops at the first matching filter, so a
                    // family matching two filters is added once.
                    if(item.IndexOf(Fl, StringComparison.OrdinalIgnoreCase)>=0)
                    { fontFamilies2.Add(item); break; }
                }
            }
            
            DA.SetDataList(0, fontFamilies);
            DA.SetDataList(1, fontFamilies2);
        }

        protected override System.Drawing.Bitmap Icon => Resources.FontsFilterComponent;

        public override Guid ComponentGuid => new Guid("67D3023A-9D21-4A18-A2D3-7AF3D370CE93");

    }
}
