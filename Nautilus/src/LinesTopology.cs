/*
 * Turns a list of open curves into a point network. Each input becomes straight pieces: polycurve
 * segments, polyline segments, or one end-to-end chord for any other open curve. CurveTools then
 * merges endpoints that lie within the tolerance into shared points and returns those points with
 * curve–point, point–point and point–curve index trees. Two lists grow in lock-step: `lines` feeds
 * the topology and `curves` feeds the output geometry, so index i in every tree refers to
 * curves[i]. A closed curve that is neither linear nor a polyline throws and stops the solve.
 */
using Grasshopper.Kernel;
using ELDEREX;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Nautilus
{
    public class LinesTopology : GH_Component
    {
        public LinesTopology()
          : base("Curves Topology", "CurvesTopology",
              "Curves network topology, polylines will be exploded to lines, Polycurve will also be exploded. Curve must not be closed",
              "Nautilus", "Topology")

        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "C", "Curves indeed, could be line, polyline,  polycurve and open curve,", GH_ParamAccess.list);
            // The default of 0.01 is in model units. Values at or below zero are rejected later in
            // SolveInstance.
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance", GH_ParamAccess.item, 0.01);
            // True selects CurveTools.LineTopology and false selects LineTopologyOld. Both fill
            // the same four outputs.
            pManager.AddBooleanParameter("Method", "M", "Method with Rtree", GH_ParamAccess.item, true);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "P", "Points", GH_ParamAccess.list);
            pManager.AddIntegerParameter("CurvePoints", "CP", "Curve Points Topology", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("PointPoints", "PP", "Point Points topology", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("PointCurves", "PC", "Point Curve Topology", GH_ParamAccess.tree);
            // These pieces are in the same order as the lines given to the topology, so curve
            // index i in CP and PC is Curves[i] here.
            pManager.AddCurveParameter("Curves", "C", "Curves that are used to make the topology", GH_ParamAccess.list);

        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Curve> curveList = new List<Curve>();
            if (!DA.GetDataList(0, curveList)) return;

            // Polylines and Polycurves will be exploded and added as Line
            List<Curve> curves = new List<Curve>();
            // Holds only start-to-end chords, so the topology never sees a curve's shape between
            // its endpoints.
            List<Line> lines = new List<Line>();

            foreach (Curve curve in curveList)
            {
                // Skipped items shift the indices of later curves. For example, inputs [null, A,
                // B] make A curve 0 and B curve 1.
                if (curve == null || !curve.IsValid)
                    continue;

                // Checked before IsLinear so that every polycurve is exploded. Each segment, even
                // an arc, becomes one chord in lines, while the real segment goes to curves.
                if (curve is PolyCurve polyCurve)
                {
                    Curve[] segments = polyCurve.DuplicateSegments();
                    foreach (Curve c in segments)
                    {
                        lines.Add(new Line(c.PointAtStart, c.PointAtEnd));
                        curves.Add(c);
                    }
                    
                }
                else if (curve.IsLinear())
                {
                    // A linear curve of any type is reduced to its two endpoints and kept as a
                    // single piece.
                    lines.Add(new Line(curve.PointAtStart, curve.PointAtEnd));
                    curves.Add(curve.DuplicateCurve());
                   
                }
                else
                {
                    Polyline polyline = null;

                    // Reached only for non-linear curves. A three-point L-shaped polyline yields
                    // two lines here and two NURBS copies of those same lines.
                    if (curve.IsPolyline())
                    {
                        // If the polyline can't be extracted, the curve adds nothing to either
                        // list.
                        if (curve.TryGetPolyline(out polyline))
                        {
                            Line[] lines_temp = polyline.GetSegments();
                            lines.AddRange(lines_temp);                                     // Add polyline segments as is
                            foreach (var line in lines_temp) curves.Add(line.ToNurbsCurve());      // Convert those same segments to curves and add
                        }
                    }
                    else
                    {
                        // A closed free-form curve has equal start and end points, so its chord
                        // would have zero length. The exception ends the whole solve instead.
                        if (curve.IsClosed)
                            throw new Exception("Lines/Curves Network Topology : There is one curve that is closed !");

                        // An open free-form curve is represented by the straight chord between its
                        // ends, while its original shape is kept in curves.
                        lines.Add(new Line(curve.PointAtStart, curve.PointAtEnd));
                        curves.Add(curve.DuplicateCurve());
                    }
                }
            }

            double Tolerance = 0.01;
            // If the input can't be read, the 0.01 default above stays.
            DA.GetData(1, ref Tolerance);

            // This check runs after the curves are processed, so a closed curve still throws
            // before the tolerance is looked at.
            if (Tolerance <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Tolerance can't be null or negative");
                return;
            }

            bool method = true;
            DA.GetData(2, ref method);

            if (lines == null) return;

            // Reached when every input was null, invalid or an unextractable polyline. In that
            // case no output is set.
            if (lines.Count < 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "There must be more than 1 line");
                return;
            }

            // Assigned through the out parameters of whichever topology method runs.
            List<Point3d> points = default;
            DataTree<int> PointCurve = default, PointPoint = default, CurvePoint = default;

            if (method)
            {
                CurveTools.LineTopology(lines, Tolerance, out points, out CurvePoint, out PointPoint, out PointCurve);
            }
            else
            {
                CurveTools.LineTopologyOld(lines, Tolerance, out points, out CurvePoint, out PointPoint, out PointCurve);
            }
            
            // Outputs 0 to 3 come from the topology method. Output 4 is the curves list built
            // above, in matching order.
            DA.SetDataList(0, points);
            DA.SetDataTree(1, CurvePoint);
            DA.SetDataTree(2, PointPoint);
            DA.SetDataTree(3, PointCurve);
            DA.SetDataList(4, curves);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.LinesTopology;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("9A4B4801-CFDB-4D07-8FF5-44C526924C5D"); }
        }
    }
}
