/*
 * Builds roofs and medial axes from planar curve regions at a user-given roof angle, with distance
 * tolerances sized automatically per region. SolveInstance reads the curves, the angle (adding a
 * degree slider when unwired), the roof type, the sorting tolerance and a clamped precision
 * factor. PrintTools.SortCurves3D splits each branch into regions with planes. Each region's
 * curves are rebuilt as lines and arcs and passed to Roof.SandDuneCurves. The raw sorted curves,
 * rebuilt curves, roof breps and medial-axis polycurves are written to four trees, one sub-branch
 * per region.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using ELDEREX;
using Rhino.Geometry;
using Grasshopper.Kernel;
using Rhino;

namespace Nautilus
{
    public class RegionToRoofAutomaticComponent : GH_Component
    {
        /// <summary>
        /// Set on each solve so they can be passed by ref to InputTools.
        /// </summary>
        private GH_Document GrasshopperDocument;
        private IGH_Component Component;

        public RegionToRoofAutomaticComponent()
          : base("Curve Region To Roof | Automatic", "RegionToRoof",
              "Transform a planar curve region to roof, using lines and arcs, use automatic tolerancing. Also output Medial Axis. If you want to use a polyline provide a polyline as input",
              "Nautilus", "Surface")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "C", "Planar curves", GH_ParamAccess.tree);
            // With an angle parameter the value may arrive in degrees or radians; SolveInstance
            // checks UseDegrees before using it.
            pManager.AddAngleParameter("Angle of Roof", "A", "Angle [-85°, 85°]", GH_ParamAccess.item, 0.7853975);
            pManager.AddIntegerParameter("Roof type", "R", "Type = 0 => Round : Constant slope (sand) " +
                                                           " Type = 1 => Butt  : Angular (roof) " +
                                                           "Type = 2 => Square : Simple",
                GH_ParamAccess.item, 0);
            // Used only by SortCurves3D; the per-region tolerances ignore it.
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance used for sorting curves", GH_ParamAccess.item, 0.01);
            pManager.AddNumberParameter("Precision factor", "F", "This is used to multiply the automatic distance tolerances [0.1 to 1]" 
                , GH_ParamAccess.item, 1.0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Receives each region's input curves unchanged, in sorted order.
            pManager.AddCurveParameter("Sorted Curves", "Curves", "Sorted curves by region", GH_ParamAccess.tree);
            pManager.AddCurveParameter("Lines and Arcs Curves", "LinesArcs", "Sorted curves as lines and Arcs by region", GH_ParamAccess.tree);
            pManager.AddBrepParameter("Roof", "R", "Roof as Brep", GH_ParamAccess.tree);
            pManager.AddCurveParameter("MedialAxis", "M", "Medial axis as group of curves", GH_ParamAccess.tree);
           
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<GH_Curve> _Curves = new GH_Structure<GH_Curve>();
            if (!DA.GetDataTree(0, out _Curves)) return;
            DataTree<Curve> Curves = GrasshopperTools.GH_Structure_Curve_to_DataTree(_Curves);
            Component = this;
            GrasshopperDocument = OnPingDocument();
            int inputPosition = 1;
            // InputTools.Slider is called only while the angle has no source, and the parameter is
            // then switched to degrees so the value is read in degrees.
            if (Component.Params.Input[inputPosition].SourceCount == 0)
            {
                InputTools.Slider(ref Component, ref GrasshopperDocument, inputPosition, 11, -180, 180, 0, 45);
                Grasshopper.Kernel.Parameters.Param_Number angleParam = Params.Input[inputPosition] as Grasshopper.Kernel.Parameters.Param_Number;
                if (angleParam != null)
                {
                    angleParam.UseDegrees = true;
                }
            }          
            // If GetData reads nothing, 45 is kept and, when the parameter is in degrees, becomes
            // about 0.785 rad.
            double AngleRad = 45;
            DA.GetData(inputPosition, ref AngleRad);
            // Converts only in degree mode; for example 30 becomes about 0.524 rad, and a value
            // already in radians is passed as it is.
            if ((Params.Input[inputPosition] as Grasshopper.Kernel.Parameters.Param_Number).UseDegrees)
            {
                AngleRad = RhinoMath.ToRadians(AngleRad);
            }

            inputPosition = 2;
            // The roof-type helper is likewise applied only to an unwired input 2.
            if (Component.Params.Input[inputPosition].SourceCount == 0)
                InputTools.SelectRoofType(ref Component, ref GrasshopperDocument, inputPosition, 11f);
            int type = 0;
            DA.GetData(2, ref type);

            double tolSort = 0.01;
            DA.GetData(3, ref tolSort);

            double factor = 1;
            DA.GetData(4, ref factor);
            
            // Clamps the factor to [0.05, 2]; for example 0.01 becomes 0.05.
            factor = Math.Max(0.05, Math.Min(2, factor));
            double tolerance = 0.1;
            double angleTolerance = 0.1;
            double toleranceColinear = 0.001;

            bool allowGaps = false;
            bool allowOverlaps = true;
            bool allowOverlapOutput = false;

            GH_Structure<GH_Curve> outlineStruct = new GH_Structure<GH_Curve>();
            GH_Structure<GH_Curve> outlineNoPolyStruct = new GH_Structure<GH_Curve>();
            GH_Structure<GH_Brep> RoofStruct = new GH_Structure<GH_Brep>();
            GH_Structure<GH_Curve> MedialAxisStruct = new GH_Structure<GH_Curve>();
            for (int j = 0; j < Curves.BranchCount; j++)
            {
                (List<List<Curve>> curveRegion, List<List<Plane>> region3DPlane) = PrintTools.SortCurves3D(Curves.Branch(j), tolSort, angleTolerance);
                for (int i = 0; i < curveRegion.Count; i++)
                {
                    List<Curve> srf = curveRegion[i];
                    Plane pln = region3DPlane[i].First();
                    List<Curve> outlineNoPoly = new List<Curve>();
                    BoundingBox bounds = srf[0].GetBoundingBox(pln);
                    // Measured on the region's first curve in its plane; a diagonal of 20 with
                    // factor 0.5 gives 0.1, so toleranceColinear is 0.00025 and the roof spacing
                    // tolerance*10 is 1.
                    tolerance = bounds.Diagonal.Length / 100 * factor;
                    angleTolerance = 0.1;
                    toleranceColinear = tolerance / 400;
                    foreach (Curve crv in srf)
                    {
                        List<Curve> cv = CurveTools.CurveToLinesAndArcs(crv, tolerance, angleTolerance, tolerance * 10, crv.GetLength() * 2);
                        // Curves with an empty conversion are skipped, so outline and rebuilt
                        // branches can differ in count.
                        if (cv.Count > 0)
                        {
                            Curve cv2 = cv[0];
                            outlineNoPoly.Add(CurveTools.HealTangencyArcAndLinesCurve(cv2, angleTolerance / 100, angleTolerance));
                        }
                    }

                    GH_Path path = Curves.Path(j);
                    // Each region gets its own branch under the input path, for example {2} region
                    // 0 gives {2;0}.
                    path = path.AppendElement(i);
                    foreach (Curve crv in srf)
                    {
                        outlineStruct.Append(new GH_Curve(crv), path);
                    }
                    foreach (Curve crv in outlineNoPoly)
                    {
                        outlineNoPolyStruct.Append(new GH_Curve(crv), path);
                    }
                    // The roof spacing is tied to the region size through tolerance*10, and the
                    // final flag is true, unlike the medial-axis and hidden components.
                    var roof = Roof.SandDuneCurves(outlineNoPoly, pln, type, toleranceColinear, AngleRad, allowGaps, allowOverlaps, tolerance * 10, allowOverlapOutput, true);
                    foreach (Brep brep in roof.Item1)
                    {
                        RoofStruct.Append(new GH_Brep(brep), path);
                    }
                    foreach (PolyCurve crv in roof.Item2)
                    {
                        MedialAxisStruct.Append(new GH_Curve(crv), path);
                    }

                }
            }

            // Data trees are set in the same order as the outputs were registered.
            DA.SetDataTree(0, outlineStruct);
            DA.SetDataTree(1, outlineNoPolyStruct);
            DA.SetDataTree(2, RoofStruct);
            DA.SetDataTree(3, MedialAxisStruct);

        }


        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override Bitmap Icon
        {
            get
            {
                    return Properties.Resources.CurveRegionToRoofComponent;
               
            }
        }

        public override Guid ComponentGuid
        {
            // Differs from the hidden component's GUID, so the two are separate components in
            // saved files.
            get { return new Guid("70A1A4C3-6009-4F8F-937C-6005A5062480"); }
        }
    }
}
