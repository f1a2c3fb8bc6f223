/*
 * Turns planar curve regions into roof Breps and medial-axis curves. Each input branch is grouped
 * by ELDEREX.PrintTools.SortCurves3D_2 into regions, and each region comes with its own curves and
 * plane. Every curve is rebuilt as lines and arcs and tangency-healed, then
 * ELDEREX.Roof.SandDuneCurves builds that region's roof. Results go into two trees whose paths are
 * the input branch path plus the region index. Inputs 1 and 2 get InputTools helper calls while
 * they are unwired.
 */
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
using System.Runtime.InteropServices.WindowsRuntime;

namespace Nautilus
{
    public class RegionToRoofComponent : GH_Component
    {
        /// <summary>
        /// Passed by ref to the InputTools helpers and reassigned at the start of each solve.
        /// </summary>
        private GH_Document GrasshopperDocument;
        private IGH_Component Component;
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public RegionToRoofComponent()
          : base("Curve Region To Roof", "RegionToRoof",
              "Transform a planar curve region to roof, using lines and arcs. Also output Medial Axis. If you want to use a polyline provide a polyline as input",
              "Nautilus", "Surface")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.primary;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Registered with list access, but the solve reads input 0 as a whole tree so that
            // each branch is processed separately.
            pManager.AddCurveParameter("Curves", "C", "Planar curves", GH_ParamAccess.list);
            // The default is in radians: 0.7853975 is about π/4, i.e. 45°.
            pManager.AddAngleParameter("Angle of Roof", "A", "Angle [-85°, 85°]", GH_ParamAccess.item, 0.7853975);
            pManager.AddIntegerParameter("Roof type", "R", "Type = 0 => Round : Constant slope (sand)  Type = 1 => Butt  : Angular (roof) Type = 2 => Square : Simple", GH_ParamAccess.item,0  );

            pManager.AddNumberParameter("Tolerance", "T", "Tolerance used to transform curve to arcs and lines or just lines, ~1/100 of the size", GH_ParamAccess.item, 0.1);
            pManager.AddNumberParameter("AngleTolerance", "AT", "Angle tolerance used to transform curve to arcs and lines [0.01 0.2]", GH_ParamAccess.item, 0.1);
            // Shares its name and nickname with input 3, so the code tells them apart by index
            // only: 3 feeds the line-and-arc conversion and 5 feeds the Brep operations.
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance used for Brep stuff, ~1/10000 of the size", GH_ParamAccess.item, 0.001);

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
            // If the tree can't be read, the solve returns without setting either output.
            if (!DA.GetDataTree<GH_Curve>(0 , out Curves)) return;
            DataTree<Curve> Curves_Struc=  ELDEREX.GrasshopperTools.GH_Structure_Curve_to_DataTree(Curves);
            Component = this;
            GrasshopperDocument = OnPingDocument();
            int i = 1;
            
            bool b = false;
            double radianAngle = 45;
            // When input 1 is unwired, the helper is called and b is set, so the parameter is
            // switched to degrees below.
            if (Component.Params.Input[i].SourceCount == 0) { InputTools.Slider(ref Component, ref GrasshopperDocument, i,   11, -85, 85,1, 45); b = true; }; DA.GetData(1, ref radianAngle);
            // The cast relies on input 1 having been registered with AddAngleParameter, which
            // creates a Param_Number.
            Grasshopper.Kernel.Parameters.Param_Number p = (Grasshopper.Kernel.Parameters.Param_Number)(base.Params.Input[1]);
            if(b) { p.UseDegrees = true; }
            // In degree mode the value is converted, so 45 becomes 45 × π/180 ≈ 0.785 rad. If the
            // input is wired and not in degree mode, the value is used as radians unchanged.
            if (p.UseDegrees)
            {
                radianAngle = Rhino.RhinoMath.ToRadians(radianAngle);

            }
            i = 2;
            if (Component.Params.Input[i].SourceCount == 0) { InputTools.SelectRoofType(ref Component, ref GrasshopperDocument, i, 11 ); }
            int typeCurve = 0; DA.GetData(2, ref typeCurve);

            double tolerance = 0.1;DA.GetData(3, ref tolerance);

            double angleTolerance = 0.1; DA.GetData(4, ref angleTolerance);
            double ToleranceBrep = 0.001;
            DA.GetData(5, ref ToleranceBrep);
            // These two flags are fixed here rather than taken from inputs and are passed
            // unchanged to SandDuneCurves.
            bool outer = false;
            bool solidBool = true; 

            GH_Structure<GH_Brep> GHBreps = new GH_Structure<GH_Brep> ();
            GH_Structure<GH_Curve> GHCurves = new GH_Structure<GH_Curve>();
            for (int t = 0; t < Curves_Struc.BranchCount; t++)
            {
                (List<List<Curve>> lst_Curves_Outer_Inner, List<List<Polyline>> polylines_outer_inner,List<Plane> plane_outer_inner )=ELDEREX.PrintTools.SortCurves3D_2(Curves_Struc.Branch(t), tolerance, angleTolerance);
                for (int h = 0; h < lst_Curves_Outer_Inner.Count; h++) 
                {
                    List<Curve> curves_outer_inner = lst_Curves_Outer_Inner[h];
                    List<Polyline> polylines = polylines_outer_inner[h];
                    Plane plane = plane_outer_inner[h];
                    List<Curve> curves = new List<Curve>();
                    foreach (Curve c in curves_outer_inner)
                    {
                        // With the default tolerance of 0.1, the third numeric argument is 1.0,
                        // and the last is twice the curve's length. Only the first curve returned
                        // is kept; a curve that yields nothing is dropped from the region.
                        List<Curve> curves2 = CurveTools.CurveToLinesAndArcs(c, tolerance, angleTolerance, tolerance*10 , c.GetLength() * 2);
                        if (curves2.Count > 0) 
                        {
                            Curve c2=curves2[0];
                            // With the default angle tolerance of 0.1, the healing call receives
                            // 0.001 and 0.1.
                            curves.Add(CurveTools.HealTangencyArcAndLinesCurve(c2, angleTolerance/100, angleTolerance));
                        }
                    }
                    
                    // Item1 holds the roof Breps and Item2 the medial-axis PolyCurves, and both
                    // are output. Item3 is not output. The offset-like argument is tolerance*10,
                    // e.g. 1.0 with the defaults.
                    Tuple<List<Brep>, List<PolyCurve>, List<List<Line>>> lst_outputs = ELDEREX.Roof.SandDuneCurves(curves, plane, typeCurve, ToleranceBrep , radianAngle, outer, solidBool, tolerance*10, false, false) ;
                    GH_Path path=Curves_Struc.Path(t);
                    // AppendElement returns a new path, so the result must be reassigned. For
                    // example, branch {0} with region 2 becomes {0;2}, which keeps each region in
                    // its own branch of both outputs.
                    path = path.AppendElement(h) ;
                    foreach (Brep b2 in lst_outputs.Item1) 
                    {
                        GHBreps.Append(new GH_Brep(b2), path );   
                    }
                    foreach (PolyCurve c2 in lst_outputs.Item2)
                    {
                        GHCurves.Append(new GH_Curve(c2), path);
                    }

                }
            }
            // Both trees share the same paths, so a roof and its medial axis can be matched branch
            // by branch.
            DA.SetDataTree(0, GHBreps);
            DA.SetDataTree(1, GHCurves);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon =>Resources.CurveRegionToRoofComponent;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("13E6D16C-74C7-466D-BB9C-A32C81F1AF3A"); }
        }
    }
}
