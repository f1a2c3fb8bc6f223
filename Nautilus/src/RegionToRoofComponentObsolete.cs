using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using ELDEREX;
using Nautilus.Properties;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Security.Principal;

namespace Nautilus
{
    /// <summary>
    /// Hidden variant of the roof component that expects curves already made of lines and arcs and
    /// treats each branch as one region.
    /// </summary>
    public class RegionToRoofComponentObsolete : GH_Component
    {
        private GH_Document GrasshopperDocument;
        private IGH_Component Component;
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public RegionToRoofComponentObsolete()
          : base("Curve Region To Roof ", "RegionToRoof",
              "Transform a planar Polycurve( arc and lines) to a roof and also output medial axis",
              "Nautilus", "Surface")
        {
        }
        /// <summary>
        /// Hidden so it stays loadable in existing files but does not appear on the toolbar.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "LA", "Planar closed polycurves oriented and composed from Lines and Arcs", GH_ParamAccess.list);
            pManager.AddAngleParameter("Angle of Roof", "A", "Angle [-85°, 85°]", GH_ParamAccess.item, 0.7853975);
            pManager.AddIntegerParameter("Roof type", "R", "", GH_ParamAccess.item,0  );
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance used for Brep stuff", GH_ParamAccess.item, 0.001);

        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Roof", "R", "Roof as Brep", GH_ParamAccess.list);
            pManager.AddCurveParameter("MedialAxis", "M", "Medial axis as group of curves", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<GH_Curve> Curves = new GH_Structure<GH_Curve>();
            if (!DA.GetDataTree<GH_Curve>(0 , out Curves)) return;
            DataTree<Curve> Curves_Struc=  ELDEREX.GrasshopperTools.GH_Structure_Curve_to_DataTree(Curves);
            Component = this;
            GrasshopperDocument = OnPingDocument();

            int i = 1;
            bool b = false;

            // An unconnected angle input gets a degree slider from -85 to 85, and the flag below
            // turns on degree conversion.
            if (Component.Params.Input[i].SourceCount == 0) { InputTools.Slider(ref Component, ref GrasshopperDocument, i, 11, -85, 85,1, 45); b =true; }


            double radianAngle = 0.1; DA.GetData(1, ref radianAngle);
            Grasshopper.Kernel.Parameters.Param_Number p = (Grasshopper.Kernel.Parameters.Param_Number)(base.Params.Input[1]);
            if(b) { p.UseDegrees = true; }
            if (p.UseDegrees)
            {
                radianAngle = Rhino.RhinoMath.ToRadians(radianAngle);

            }

            i = 2;
            if (Component.Params.Input[i].SourceCount == 0) { InputTools.SelectRoofType(ref Component, ref GrasshopperDocument, i, 11 ); }
             
            int typeCurve=0; DA.GetData(2, ref typeCurve);
            
            double ToleranceBrep = 0.001;
            DA.GetData(3, ref ToleranceBrep);
            bool outer = false;
            bool solidBool = true; 
            

            GH_Structure<GH_Brep> GHBreps = new GH_Structure<GH_Brep> ();
            GH_Structure<GH_Curve> GHCurves = new GH_Structure<GH_Curve>();
            for (int t = 0; t < Curves_Struc.BranchCount; t++)
            {
                List<Curve> curves = Curves_Struc.Branch(t);
                // WorldZX is used only when TryGetPlane fails; the first curve of the branch
                // decides the plane for the whole branch.
                Plane p2 =Plane.WorldZX;
                // curves[0] is read without a count check, so a branch must contain at least one
                // curve.
                curves[0].TryGetPlane(out p2);
                // The plane is flipped for a clockwise first curve so that curve reads
                // counter-clockwise in the plane passed on.
                if (curves[0].ClosedCurveOrientation(p2) == CurveOrientation.Clockwise) { p2.Flip(); }
                // Here the last tolerance argument is ToleranceBrep*100, e.g. 0.1 for the default
                // 0.001.
                Tuple<List<Brep>, List<PolyCurve>, List<List<Line>>> lst_outputs=ELDEREX.Roof.SandDuneCurves(curves, p2,typeCurve,ToleranceBrep, radianAngle, outer , solidBool, ToleranceBrep*100,false, false) ;
                foreach ( Brep b2 in lst_outputs.Item1)
                {
                    GHBreps.Append(new GH_Brep(b2), Curves_Struc.Path(t));
                }
                foreach (PolyCurve c in lst_outputs.Item2)
                {
                    GHCurves.Append(new GH_Curve(c), Curves_Struc.Path(t));
                }
            }
            DA.SetDataTree(0, GHBreps);
            DA.SetDataTree(1, GHCurves);
        }
         

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Resources.CurveRegionToRoofComponent;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("0C81CC4E-48F4-4FD2-8B32-275C840F2D14"); }
        }
    }
}
