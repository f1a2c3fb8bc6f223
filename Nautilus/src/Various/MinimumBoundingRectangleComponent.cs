/*
 * Grasshopper component that finds the smallest rectangle enclosing a set of geometry relative to
 * a chosen plane, together with the 2D convex hull of that geometry. Objects are sampled into
 * points at the given tolerance and moved from the plane into world XY. They are then passed to
 * MinimumBoundingRectangle.FindMinimumBoundingRectangle, and the resulting hull and rectangle are
 * moved back onto the plane. Tools.FitPlaneFromPolylineRectangle then supplies a plane on the
 * rectangle and its two side lengths.
 */
using ELDEREX;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Rhino.Display;
using Rhino.DocObjects;
using Grasshopper.Kernel.Types;

namespace Nautilus.Various
{
    public class MinimumBoundingRectangleComponent : GH_Component
    {
        public MinimumBoundingRectangleComponent() : base("Minimum Bounding Rectangle", "MinRect", "Create a Bounding Rectangle and a 2D convex Hull", "Nautilus", "Various") { }
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Objects", "Objects", "Objects that will be used", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Plane", "Plane", "Projection Plane by default XY plane", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddNumberParameter("Tolerance", "Tol", "Tolerance used to transform geometries to points, by default 0.01", GH_ParamAccess.item, 0.01);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Convex Hull", "Convex", "Bounding Sphere", GH_ParamAccess.item);
            pManager.AddCurveParameter("Bounding Rectangle", "Rect", "Curves from Bounding Sphere", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Center Plane", "Plane", "Rectangle  Centered Plane", GH_ParamAccess.item);
            pManager.AddNumberParameter("RectLengthX", "LengthX", "Rectangle length along X", GH_ParamAccess.item);
            pManager.AddNumberParameter("RectLengthY", "LengthY", "Rectangle length along Y", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<IGH_GeometricGoo> objects = new List<IGH_GeometricGoo>();
            // With no input objects the solve ends and every output stays unset.
            if (!DA.GetDataList(0, objects))
                return;

            Plane plane = Plane.WorldXY;
            DA.GetData(1, ref plane);

            double tolerance = 0.01;
            DA.GetData(2, ref tolerance);

            // The tolerance controls how the geometry is turned into points and is passed on
            // without clamping.
            List<Point3d> points = GrasshopperTools.GetPointsFromIGH_geometry(objects, tolerance);

            // PlaneToPlane maps the input plane onto world XY, so the rectangle search always
            // works in XY coordinates. With the default WorldXY plane this is the identity.
            Transform orientationTransform = Transform.PlaneToPlane(plane, Plane.WorldXY);

            Point3dList list = new Point3dList(points);
            // Transforms the points held by the Point3dList in place.
            list.Transform(orientationTransform);

            var result = MinimumBoundingRectangle.FindMinimumBoundingRectangle(list);
            Polyline convexHull = result.Item1;
            Polyline MinRectangle = result.Item2;

            // The inverse mapping back to the input plane is applied to both results, so they sit
            // where the original geometry lies.
            Transform orientationBackTransform = Transform.PlaneToPlane(Plane.WorldXY, plane);

            convexHull.Transform(orientationBackTransform);
            MinRectangle.Transform(orientationBackTransform);

            // The plane and lengths are computed from the rectangle after it has been moved back,
            // so they are expressed in the input plane's position.
            var planelengths = Tools.FitPlaneFromPolylineRectangle(MinRectangle, plane);
            Plane rectNewPlane = planelengths.plane;
            double lengthX = planelengths.lengthX;
            double lengthY = planelengths.lengthY;

            DA.SetData(0, convexHull);
            DA.SetData(1, MinRectangle);
            DA.SetData(2, rectNewPlane);
            DA.SetData(3, lengthX);
            DA.SetData(4, lengthY);
        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.BoundingRectangleComponent;
        public override Guid ComponentGuid => new Guid("E918DD68-AE83-4F6F-B584-3F748AC54FF1");
    }
}
