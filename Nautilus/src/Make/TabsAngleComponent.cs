/*
 * Reports each edge of a set of closed planar polylines together with an angle between faces at
 * that edge. The curves are wrapped in PlanarPolygonWithTabs using one hundredth of the input
 * tolerance. When Orient is positive, the curves are first oriented consistently and optionally
 * reversed, and the polygon is rebuilt from them. The polygon's AllEdges then fill two parallel
 * lists, edge lines and angles, so item i of one output matches item i of the other. Below licence
 * level 1 the component is hidden from the toolbar, but it still solves with a warning.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using ELDEREX;
using Grasshopper.Kernel.Types;

namespace Nautilus.Make
{
    public class TabsAngleComponent : GH_Component
    {
        public TabsAngleComponent()
          : base("Finger Angle", "FingerAngle",
              "Angle at edge ",
              "Nautilus", "Make")
        {
        }

        public override GH_Exposure Exposure
        {
            get
            {
                // Without Math.Abs, any negative licence level also hides the component here.
                if (SingletonLicence.Instance.GetLicenceLevel() < 1)
                    return GH_Exposure.hidden;
                else
                    return GH_Exposure.quarternary;
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "C", "Curves as closed planar polylines", GH_ParamAccess.list);
            pManager.AddGenericParameter("FingerObject", "Finger", "Instance of a Finger Joint object (Regular, Two Fingers or Bits Coded)", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Boolean", "B", "If true, calculate unions of curves", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Clipper", "C", "If true, use clipper instead use Rhino", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("AddCutters", "A", "If true, add lateral cutters", GH_ParamAccess.item, true);
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance used Clipper, divided by 10 for Rhino", GH_ParamAccess.item, 0.01);
            pManager.AddIntegerParameter("Orient", "O", "If 0 curves orientation is not changed, if 1 consistant orientation, if 2 consistant orientation flipped", GH_ParamAccess.item, 0);
            pManager.AddBooleanParameter("Corner", "Corner", "If true will add a tab in 90° Cubic Corner ", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Edge", "E", "Edge", GH_ParamAccess.list);
            pManager.AddNumberParameter("Angle", "A", "Angle", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // A low licence does not stop the solve; the component only raises a warning and
            // continues.
            if (SingletonLicence.Instance.GetLicenceLevel() < 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Licence < 1 => Component will output partial results");
            }

            List<Curve> curves = new List<Curve>();
            // If the curves input is missing, the solve returns before setting any output, leaving
            // both lists empty.
            if (!DA.GetDataList(0, curves))
                return;

            IGH_Goo GH_Object = null;
            if (DA.GetData(1, ref GH_Object))
            {
                TabsAbstract fingerJoint = null;
                if (GH_Object != null)
                {
                    GH_Object.CastTo(out fingerJoint);
                }
            }

            bool Boolean = true;
            DA.GetData(2, ref Boolean);
            bool Clipper = true;
            DA.GetData(3, ref Clipper);
            bool AddCutters = true;
            DA.GetData(4, ref AddCutters);
            double Tolerance = 0.01;
            DA.GetData(5, ref Tolerance);
            int Orient = 0;
            DA.GetData(6, ref Orient);
            bool Corner = false;
            DA.GetData(7, ref Corner);

            // The polygon tolerance is the input divided by 100, so the 0.01 default becomes
            // 0.0001.
            PlanarPolygonWithTabs polygon = new PlanarPolygonWithTabs(curves, Tolerance / 100);

            // An Orient of 0 or any negative value keeps the polygon built above. A value of 1
            // uses the consistently oriented curves, and 2 also reverses each one; values above 2
            // behave like 1.
            if (Orient > 0)
            {
                List<Curve> orientedCrvs = CurveTools.OrientPolylinesConsistently(curves, Tolerance);
                List<Curve> output = new List<Curve>();
                foreach (Rhino.Geometry.Curve crv in orientedCrvs)
                {
                    if (Orient == 2)
                        crv.Reverse();
                    output.Add(crv);
                }
                // This replaces the polygon built earlier, using the same tolerance but the
                // reoriented curves.
                polygon = new PlanarPolygonWithTabs(output, Tolerance / 100);
            }

            List<Line> polyline = new List<Line>();
            List<double> angles = new List<double>();

            // Both lists are filled in one pass over AllEdges, which keeps lines and angles
            // index-aligned.
            foreach (var edge in polygon.AllEdges)
            {
                polyline.Add(edge.GetEdgeAsLine());
                angles.Add(edge.GetAngleBetweenFaces());
            }

            DA.SetDataList(0, polyline);
            DA.SetDataList(1, angles);
        }

        /// <summary>
        /// A null icon makes Grasshopper fall back to its default component image.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("5F5E43CA-4D73-44E9-A6CC-7E4BA1D196DD");
    }
}
