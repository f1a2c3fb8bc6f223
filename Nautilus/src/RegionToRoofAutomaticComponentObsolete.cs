/*
 * A hidden roof component that turns planar curve regions into roof breps and medial-axis
 * polycurves at a given angle. SolveInstance reads curves, angle (adding a degree slider when
 * unwired), roof type and a clamped precision factor. Each branch is sorted into regions with a
 * fixed 0.1 tolerance, and each region's curves are rebuilt as lines and arcs with tolerances
 * scaled to the region. Roof.SandDuneCurves then builds the geometry. Only the roof breps and
 * medial axes are output, one sub-branch per region.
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
    public class RegionToRoofAutomaticComponentObsolete : GH_Component
    {
        private GH_Document GrasshopperDocument;
        private IGH_Component Component;

        public RegionToRoofAutomaticComponentObsolete()
          : base("Curve Region To Roof | Automatic", "RegionToRoof",
              "Transform a planar curve region to roof, using lines and arcs, use automatic tolerancing. Also output Medial Axis. If you want to use a polyline provide a polyline as input",
              "Nautilus", "Surface")
        {
        }
        /// <summary>
        /// Hidden exposure keeps it off the toolbar, while definitions that already contain it
        /// still load it by its GUID.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "C", "Planar curves", GH_ParamAccess.tree);
            pManager.AddAngleParameter("Angle of Roof", "A", "Angle [-85°, 85°]", GH_ParamAccess.item, 0.7853975);
            pManager.AddIntegerParameter("Roof type", "R", "Type = 0 => Round : Constant slope (sand) " +
                                                           " Type = 1 => Butt  : Angular (roof) " +
                                                           "Type = 2 => Square : Simple",
                GH_ParamAccess.item, 0);
            // With no sorting-tolerance input, the factor is input 3 rather than 4.
            pManager.AddNumberParameter("Precision factor", "F", "This is used to multiply the automatic distance tolerances [0.1 to 1]"
                , GH_ParamAccess.item, 1.0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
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
            // The slider and degree mode are applied only when the angle input has no sources.
            if (Component.Params.Input[inputPosition].SourceCount == 0)
            {
                InputTools.Slider(ref Component, ref GrasshopperDocument, inputPosition, 11, -180, 180, 0, 45);
                Grasshopper.Kernel.Parameters.Param_Number angleParam = Params.Input[inputPosition] as Grasshopper.Kernel.Parameters.Param_Number;
                if (angleParam != null)
                {
                    angleParam.UseDegrees = true;
                }
            }
            // If nothing is read, 45 is used and converted to about 0.785 rad in degree mode.
            double AngleRad = 45;
            DA.GetData(inputPosition, ref AngleRad);
            if ((Params.Input[inputPosition] as Grasshopper.Kernel.Parameters.Param_Number).UseDegrees)
            {
                AngleRad = RhinoMath.ToRadians(AngleRad);
            }

            inputPosition = 2;
            if (Component.Params.Input[inputPosition].SourceCount == 0)
                InputTools.SelectRoofType(ref Component, ref GrasshopperDocument, inputPosition, 11f);
            int type = 0;
            DA.GetData(2, ref type);

            double factor = 1;
            DA.GetData(3, ref factor);

            // Clamps to [0.05, 2]; for example 3 becomes 2.
            factor = Math.Max(0.05, Math.Min(2, factor));
            double tolerance = 0.1;
            double angleTolerance = 0.1;
            double toleranceColinear = 0.001;

            bool allowGaps = false;
            bool allowOverlaps = true;
            bool allowOverlapOutput = false;

            GH_Structure<GH_Brep> RoofStruct = new GH_Structure<GH_Brep>();
            GH_Structure<GH_Curve> MedialAxisStruct = new GH_Structure<GH_Curve>();
            for (int j = 0; j < Curves.BranchCount; j++)
            {
                // Reset because the previous branch's regions left a size-based value in
                // tolerance; every branch is sorted at 0.1.
                tolerance = 0.1;
                (List<List<Curve>> curveRegion, List<List<Plane>> region3DPlane) = PrintTools.SortCurves3D(Curves.Branch(j), tolerance, angleTolerance);
                for (int i = 0; i < curveRegion.Count; i++)
                {
                    List<Curve> srf = curveRegion[i];
                    Plane pln = region3DPlane[i].First();
                    List<Curve> outlineNoPoly = new List<Curve>();
                    BoundingBox bounds = srf[0].GetBoundingBox(pln);
                    // A first-curve diagonal of 100 with factor 1 gives 1, so toleranceColinear is
                    // 0.0025 and the roof spacing is 10.
                    tolerance = bounds.Diagonal.Length / 100 * factor;
                    angleTolerance = 0.1;
                    toleranceColinear = tolerance / 400;
                    foreach (Curve crv in srf)
                    {
                        List<Curve> cv = CurveTools.CurveToLinesAndArcs(crv, tolerance, angleTolerance, tolerance * 10, crv.GetLength() * 2);
                        // Empty conversions are dropped, so a region can reach SandDuneCurves with
                        // fewer curves than it was sorted with.
                        if (cv.Count > 0)
                        {
                            Curve cv2 = cv[0];
                            outlineNoPoly.Add(CurveTools.HealTangencyArcAndLinesCurve(cv2, angleTolerance / 100, angleTolerance));
                        }
                    }

                    GH_Path path = Curves.Path(j);
                    // Regions are written below the input branch path, for example {1} region 2
                    // gives {1;2}.
                    path = path.AppendElement(i);

                    // The final flag is false here, whereas the visible roof component passes true
                    // with the same other arguments.
                    var roof = Roof.SandDuneCurves(outlineNoPoly, pln, type, toleranceColinear, AngleRad, allowGaps, allowOverlaps, tolerance * 10, allowOverlapOutput, false);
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

            // Only two outputs, roof at 0 and medial axis at 1, so neither the rebuilt curves nor
            // the candidate lines are output.
            DA.SetDataTree(0, RoofStruct);
            DA.SetDataTree(1, MedialAxisStruct);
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
            // Must stay unchanged so saved definitions still find this hidden component.
            get { return new Guid("E5824381-DD12-46D5-AB97-88C09C5FD581"); }
        }
    }
}
