/*
 * Builds a field that gives, at a point, the smallest signed distance to the circles taken as
 * spheres: the distance to the center minus the radius, negative inside. Each circle is indexed in
 * an RTree by the cube enclosing its sphere. Each evaluation searches a sphere of the search
 * radius around the point. The result never exceeds the search radius, which is also returned when
 * no sphere is found in reach.
 */
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;

using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Grasshopper.Kernel.Types.Transforms;

using Rhino;
using ELDEREX;
using Rhino.DocObjects.Custom;





namespace Nautilus.FieldScalar
{
    public class Scalar_Field_SphereSignedDistance : GH_Component
    {
        public Scalar_Field_SphereSignedDistance() : base("Scalar Field Sphere Distance", "SphereSDF", "Generates a scalar field returning the signed distance to the nearest sphere boundary.", "Nautilus", "xReplaced") { }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCircleParameter("Circles", "C", "List of circles representing spheres", GH_ParamAccess.list);
            pManager.AddNumberParameter("Max Radius", "MR", "Maximum search radius (default fallback distance)", GH_ParamAccess.item, 100.0);
            pManager.AddBooleanParameter("Auto Max Radius", "AMR", "If true, overrides Max Radius to 2 x the maximum radius found in the input circles", GH_ParamAccess.item, true);

            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("ScalarField", "SF", "Scalar Field as Delegate Func<Point3d, double>", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Circle> circles = new List<Circle>();
            // An empty or missing list ends the solve without a message or output.
            if (!DA.GetDataList(0, circles) || circles.Count == 0)
            {
                return;
            }

            double maxRadius = 100.0;
            DA.GetData(1, ref maxRadius);

            bool autoMaxRadius = true;
            DA.GetData(2, ref autoMaxRadius);

            // Example: radii 1 and 3 give a search radius of 2 × 3 = 6.
            if (autoMaxRadius)
            {
                double maxR = 0.0;
                for (int i = 0; i < circles.Count; i++)
                {
                    if (circles[i].Radius > maxR) maxR = circles[i].Radius;
                }
                maxRadius = maxR * 2.0;
            }

            RTree rtree = new RTree();
            for (int i = 0; i < circles.Count; i++)
            {

                Point3d center = circles[i].Center;
                double r = circles[i].Radius;

                // The box is the sphere's own bounding cube, not enlarged by the search radius.
                BoundingBox bbox = new BoundingBox(center.X - r, center.Y - r, center.Z - r, center.X + r, center.Y + r, center.Z + r);
                rtree.Insert(bbox, i);
            }

            Func<Point3d, double> scalarField = (Point3d pt) =>
            {
                // Starting at the search radius caps the result there.
                double minSignedDistance = maxRadius;

                Sphere neighborSearchSphere = new Sphere(pt, maxRadius);
                rtree.Search(neighborSearchSphere, (object sender, RTreeEventArgs args) =>
                {
                    int circleIndex = args.Id;
                    Circle s = circles[circleIndex];
                    // Example: a point 5 from a center of radius 3 gives 2; at distance 1 it gives
                    // -2.
                    double signedDist = pt.DistanceTo(s.Center) - s.Radius;

                    // Keeping the smallest value makes overlapping spheres act as a union, where
                    // the nearest or deepest sphere decides the value.
                    if (signedDist < minSignedDistance)
                    {
                        minSignedDistance = signedDist;
                    }
                });

                return minSignedDistance;
            };

            DA.SetData(0, scalarField);
        }


        protected override System.Drawing.Bitmap Icon => Properties.Resources.NewComponent;
        public override Guid ComponentGuid => new Guid("4111FAFE-637A-4CA0-9DCA-3073D6B5A4FC");
    }

}
