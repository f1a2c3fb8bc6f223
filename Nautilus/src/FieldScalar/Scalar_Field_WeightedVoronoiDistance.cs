/*
 * Builds an additively weighted variant of the Voronoi scalar field. Each input circle is a site,
 * its centre gives the position and its radius is subtracted from every distance. SolveInstance
 * reads the circles and a search radius, indexes each circle by a bounding cube in an RTree, and
 * outputs a closure. Each call to the closure finds the circles whose cubes meet a sphere around
 * the query point. It then returns half the gap between the two smallest weighted distances.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace Nautilus.FieldScalar
{
    public class Scalar_Field_WeightedVoronoiDistance : GH_Component
    {
        public Scalar_Field_WeightedVoronoiDistance()
          : base("Scalar Field Weighted Voronoi Distance", "WVoronoiSDF",
              "Generates a scalar field returning the distance to the nearest Additively Weighted Voronoi cell frontier (0 at boundary).",
              "Nautilus", "xReplaced")
        { }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCircleParameter("Circles", "C", "Circles representing weighted points (Center = position, Radius = weight)", GH_ParamAccess.list);
            pManager.AddNumberParameter("Max Radius", "MR", "Maximum search radius for neighbor queries", GH_ParamAccess.item, 100.0);
            pManager.AddBooleanParameter("Auto Max Radius", "AMR", "If true, sets Max Radius to the maximum radius * 4", GH_ParamAccess.item, true);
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
            // A weighted frontier needs at least two sites, so with fewer circles the component
            // warns and outputs nothing.
            if (!DA.GetDataList(0, circles) || circles.Count < 2)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "At least 2 circles are required to calculate weighted Voronoi frontiers.");
                return;
            }

            double maxRadius = 100.0;
            DA.GetData(1, ref maxRadius);

            bool useAutoRadius = false;
            DA.GetData(2, ref useAutoRadius);

            if (useAutoRadius)
            {
                // The radius is reset to 0 so that it becomes the largest of radius × 4 over all
                // circles. For example, radii 1 and 3 give 12.
                maxRadius = 0;
                for (int i = 0; i < circles.Count; i++)
                {
                    maxRadius = Math.Max(circles[i].Radius * 4, maxRadius);
                }
            }

            RTree tree = new RTree();
            for (int i = 0; i < circles.Count; i++)
            {
                Point3d c = circles[i].Center;
                double r = circles[i].Radius;
                // The cube spans the radius on every axis around the centre, so the search sphere
                // only has to touch this box, not the circle itself.
                BoundingBox bb = new BoundingBox(c.X - r, c.Y - r, c.Z - r, c.X + r, c.Y + r, c.Z + r);
                tree.Insert(bb, i);
            }

            Func<Point3d, double> sdf = (pt) =>
            {
                double minWeightedDist1 = double.MaxValue;
                double minWeightedDist2 = double.MaxValue;

                Sphere searchSphere = new Sphere(pt, maxRadius);

                tree.Search(searchSphere, (sender, args) =>
                {
                    int idx = args.Id;
                    Circle c = circles[idx];
                    // Subtracting the radius lets larger circles claim more space. A point inside
                    // a circle gets a negative weighted distance.
                    double weightedDist = pt.DistanceTo(c.Center) - c.Radius;
                    if (weightedDist < minWeightedDist1)
                    {
                        minWeightedDist2 = minWeightedDist1;
                        minWeightedDist1 = weightedDist;
                    }
                    else if (weightedDist < minWeightedDist2)
                    {
                        minWeightedDist2 = weightedDist;
                    }
                });

                // If fewer than two cubes meet the search sphere, the field falls back to
                // returning the search radius.
                if (minWeightedDist2 == double.MaxValue)
                {
                    return maxRadius;
                }

                // For example, take circle A at x=0 with r=2 and circle B at x=10 with r=1. At x=5
                // the weighted distances are 3 and 4, giving (4 − 3) × 0.5 = 0.5.
                return (minWeightedDist2 - minWeightedDist1) * 0.5;
            };

            DA.SetData(0, sdf);
        }

        protected override System.Drawing.Bitmap Icon => Nautilus.Properties.Resources.NewComponent;
        public override Guid ComponentGuid => new Guid("C50801CE-2FA6-496D-9951-3C63CE5FC39D");
    }
}
