/*
 * Turns each branch of planar curves into regions and builds a roof and medial-axis geometry for
 * each region, with the distance tolerances sized automatically. SolveInstance reads the inputs
 * and clamps the precision factor. PrintTools.SortCurves3D groups each branch into regions, each
 * with a plane. Every curve of a region is rebuilt by CurveTools into lines and arcs with
 * tolerances scaled to that region, and Roof.SandDuneCurves then builds the geometry. The rebuilt
 * outlines, plane, roof breps, medial-axis polycurves and candidate lines go to five output trees,
 * one sub-branch per region.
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
    public class RegionToMedialAxisComponent : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        private GH_Document GrasshopperDocument;
        private IGH_Component Component;

        /// <summary>
        /// Registers the component as "RegionToMAT" under the "Nautilus" tab and the "Surface"
        /// panel.
        /// </summary>
        public RegionToMedialAxisComponent()
          : base("Curve Region To Medial Axis | Automatic", "RegionToMAT",
              "Transform a planar curve region to roof, using lines and arcs, use automatic tolerancing. Also output Medial Axis. If you want to use a polyline provide a polyline as input",
              "Nautilus", "Surface")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "C", "Planar curves", GH_ParamAccess.tree);
            // Passed unchanged to SandDuneCurves as its spacing argument, so it stays fixed no
            // matter how large the region is.
            pManager.AddNumberParameter("Distance", "D", "Distance between Lines", GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter("Roof type", "R", "Type = 0 => Round : Constant slope (sand) " +
                                                           " Type = 1 => Butt  : Angular (roof) " +
                                                           "Type = 2 => Square : Simple",
                GH_ParamAccess.item, 0);
            // The value read here is clamped to [0.05, 2] in SolveInstance before it scales the
            // region tolerance.
            pManager.AddNumberParameter("Precision factor", "F", "This is used to multiply the automatic distance tolerances [0.1 to 1]"
                , GH_ParamAccess.item, 1.0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // HideParameter turns off the viewport preview of outputs 0 and 1 only; their data is
            // still set.
            pManager.AddCurveParameter("Curves", "C", "Curves as PolyCurve with Lines and Arcs  (hidden)",  GH_ParamAccess.tree);
            pManager.HideParameter(0);
            pManager.AddPlaneParameter("Plane", "P", "Plane(hidden)", GH_ParamAccess.tree);
            pManager.HideParameter(1);
            pManager.AddBrepParameter("Roof", "R", "Roof as Brep", GH_ParamAccess.tree);
            pManager.AddCurveParameter("MedialAxis", "M", "Medial axis as group of curves", GH_ParamAccess.tree);
            // Each entry of SandDuneCurves' third result gets its own sub-branch below the region
            // path.
            pManager.AddLineParameter("Lines", "L", "Lines that could be used for the Medial Axis Transform", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Kept in fields so they can be handed by ref to InputTools; both are refreshed on
            // every solve.
            Component = this;
            GrasshopperDocument = OnPingDocument();
            int inputPosition = 1;

            GH_Structure<GH_Curve> _Curves = new GH_Structure<GH_Curve>();
            // With no curve tree there is nothing to solve, and no outputs are set.
            if (!DA.GetDataTree(0, out _Curves)) return;
            DataTree<Curve> Curves = GrasshopperTools.GH_Structure_Curve_to_DataTree(_Curves);

            double Distance = 1;
            DA.GetData(1, ref Distance);


            inputPosition = 2;
            // InputTools.SelectRoofType is called only while input 2 has no source wires, so a
            // wired roof type is left alone.
            if (Component.Params.Input[inputPosition].SourceCount == 0)
                InputTools.SelectRoofType(ref Component, ref GrasshopperDocument, inputPosition, 11f);
            int type = 0;
            DA.GetData(2, ref type);


            double factor = 1;
            DA.GetData(3, ref factor);

            // Keeps the factor in [0.05, 2]; for example 5 becomes 2 and 0 becomes 0.05.
            factor = Math.Max(0.05, Math.Min(2, factor));
            double tolerance = 0.1;
            double angleTolerance = 0.1;
            double toleranceColinear = 0.001;

            bool allowGaps = false;
            bool allowOverlaps = true;
            // A fixed angle sent to SandDuneCurves where the roof components send their user
            // angle.
            double medialAxisAngle = Math.PI / 4;
            bool allowOverlapOutput = false;

            GH_Structure<GH_Curve> CurveStruct = new GH_Structure<GH_Curve>();
            GH_Structure<GH_Plane> PlaneStruct = new GH_Structure<GH_Plane>();
            GH_Structure<GH_Brep> RoofStruct = new GH_Structure<GH_Brep>();
            GH_Structure<GH_Curve> MedialStruct = new GH_Structure<GH_Curve>();
            GH_Structure<GH_Line> MedialLinesStruct = new GH_Structure<GH_Line>();

            // SortCurves3D runs with the initial 0.1 tolerance on every branch, since it is reset
            // before each branch is sorted.
            for (int j = 0; j < Curves.BranchCount; j++)
            {
                tolerance = 0.1;
                (List<List<Curve>> curveRegion, List<List<Plane>> region3DPlane) = PrintTools.SortCurves3D(Curves.Branch(j), tolerance, angleTolerance);
                for (int i = 0; i < curveRegion.Count; i++)
                {
                    List<Curve> srf = curveRegion[i];
                    // Only the first plane found for a region is used for both the bounding box
                    // and the roof.
                    Plane pln = region3DPlane[i].First();
                    List<Curve> outlineNoPoly = new List<Curve>();
                    BoundingBox bounds = srf[0].GetBoundingBox(pln);
                    // The tolerance follows the size of the region's first curve measured in the
                    // region plane; a diagonal of 50 with factor 1 gives 0.5, so toleranceColinear
                    // becomes 0.00125 and the third CurveToLinesAndArcs argument is 5.
                    tolerance = bounds.Diagonal.Length / 100 * factor;
                    angleTolerance = 0.1;
                    toleranceColinear = tolerance / 400;
                    foreach (Curve crv in srf)
                    {
                        // The last argument is twice the curve length; only the first curve of the
                        // result is kept.
                        List<Curve> cv = CurveTools.CurveToLinesAndArcs(crv, tolerance, angleTolerance, tolerance * 10, crv.GetLength() * 2);
                        // A curve whose conversion returns nothing is dropped, so outlineNoPoly
                        // can hold fewer curves than srf.
                        if (cv.Count > 0)
                        {
                            Curve cv2 = cv[0];
                            // Tangency healing uses a hundredth of the angle tolerance, 0.001, as
                            // its first threshold.
                            outlineNoPoly.Add(CurveTools.HealTangencyArcAndLinesCurve(cv2, angleTolerance / 100, angleTolerance));
                        }
                    }

                    GH_Path path = Curves.Path(j);
                    // The region index extends the input path; region 1 of branch {0} is written
                    // to {0;1}.
                    path = path.AppendElement(i);

                    // The last argument is false here, while the automatic roof component passes
                    // true.
                    var roof = Roof.SandDuneCurves(outlineNoPoly, pln, type, toleranceColinear, medialAxisAngle, allowGaps, allowOverlaps, Distance, allowOverlapOutput, false);
                   
                    foreach (Curve crv in outlineNoPoly)
                    {
                        CurveStruct.Append(new GH_Curve(crv), path);
                    }
                    // One plane per region, on the same path as its outlines.
                    PlaneStruct.Append(new GH_Plane(pln), path);
                    foreach (Brep brp in roof.Item1)
                    {
                        RoofStruct.Append(new GH_Brep(brp), path);

                    }

                    foreach (PolyCurve crv in roof.Item2)
                    {
                        MedialStruct.Append(new GH_Curve(crv), path);
                    }

                    // Each entry of Item3 is written to path plus k; for example, the third entry
                    // of region {0;1} is written to {0;1;2}.
                    for (int k = 0; k < roof.Item3.Count; k++)
                    {
                        GH_Path path2 = new GH_Path(path);
                        path2 = path2.AppendElement(k);
                        foreach (Line l in roof.Item3[k])
                        {
                            MedialLinesStruct.Append(new GH_Line(l), path2);
                        }
                    }
                }
            }

            // Output indices follow the order of RegisterOutputParams.
            DA.SetDataTree(0, CurveStruct);
            DA.SetDataTree(1, PlaneStruct);
            DA.SetDataTree(2, RoofStruct);
            DA.SetDataTree(3, MedialStruct);
            DA.SetDataTree(4, MedialLinesStruct);
        }


        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override Bitmap Icon
        {
            get
            {
                // The bitmap comes from the assembly's resources.
                return Properties.Resources.RegionToMedialAxisComponent;
            }
        }

        public override Guid ComponentGuid
        {
            // The GUID identifies the component in saved definitions, so changing it breaks files
            // that use it.
            get { return new Guid("2D5A73FE-B02A-42E9-84E3-52C22FEFD415"); }
        }
    }
}
