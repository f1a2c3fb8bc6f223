/*
 * Builds a scalar field for Grasshopper that, at any query point, measures how far that point is
 * from being equally close to its two nearest input points; the value is 0 where the two distances
 * are equal. SolveInstance reads the points and a search radius, indexes the points in an RTree,
 * and outputs a closure. Each call to the closure searches the tree within the radius and returns
 * half the gap between the nearest and second-nearest distances.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace Nautilus.FieldScalar
{
    public class Scalar_Field_VoronoiDistance : GH_Component
    {
        public Scalar_Field_VoronoiDistance()
          : base("Scalar Field Voronoi Distance", "VoronoiSDF",
              "Generates a scalar field returning the distance to the nearest Voronoi cell frontier (0 at the boundary).",
              "Nautilus", "xReplaced")
        { }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "P", "List of points generating the Voronoi field", GH_ParamAccess.list);
            pManager.AddNumberParameter("Max Radius", "MR", "Maximum search radius for neighbor queries", GH_ParamAccess.item, 100.0);
            pManager.AddBooleanParameter("Auto Max Radius", "AMR", "If true, sets Max Radius to the maximum distance between points divided by 10", GH_ParamAccess.item, true);
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("ScalarField", "SF", "Scalar Field as Delegate Func<Point3d, double>", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Point3d> points = new List<Point3d>();
            // Fewer than two points gives no second neighbour, so the component warns and outputs
            // nothing.
            if (!DA.GetDataList(0, points) || points.Count < 2)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "At least 2 points are required to calculate Voronoi frontiers.");
                return;
            }

            double maxRadius = 100.0;
            DA.GetData(1, ref maxRadius);

            bool useAutoRadius = false;
            DA.GetData(2, ref useAutoRadius);

            // Auto mode discards the Max Radius input. For example, a bounding-box diagonal of 50
            // gives a radius of 5.
            if (useAutoRadius)
            {
                var bbox = new BoundingBox(points);
                maxRadius = bbox.Diagonal.Length / 10.0;
            }

            RTree tree = new RTree();
            for (int i = 0; i < points.Count; i++)
            {
                // Each point is stored with its list index, so the search callback can read
                // `args.Id` back into `points`.
                tree.Insert(points[i], i);
            }

            // The closure captures `points`, `tree` and `maxRadius`, and runs later whenever a
            // downstream component evaluates the field. The two running minima are locals, so each
            // call starts fresh.
            Func<Point3d, double> sdf = (pt) =>
            {
                double nearestDist = double.MaxValue;
                double secondNearestDist = double.MaxValue;

                Sphere searchSphere = new Sphere(pt, maxRadius);

                // The callback keeps the two smallest distances found so far. A new minimum pushes
                // the old nearest down into second place before replacing it.
                tree.Search(searchSphere, (sender, args) =>
                {
                    int idx = args.Id;
                    double d = pt.DistanceTo(points[idx]);
                    if (d < nearestDist)
                    {
                        secondNearestDist = nearestDist;
                        nearestDist = d;
                    }
                    else if (d < secondNearestDist)
                    {
                        secondNearestDist = d;
                    }
                });

                // If fewer than two points lie inside the search sphere, the field returns the
                // radius itself as a flat fallback value.
                if (secondNearestDist == double.MaxValue)
                {
                    return maxRadius;
                }

                // For example, nearest 2 and second-nearest 6 give (6 − 2) × 0.5 = 2. Equal
                // distances give 0.
                return (secondNearestDist - nearestDist) * 0.5;
            };

            DA.SetData(0, sdf);
        }

        protected override System.Drawing.Bitmap Icon => Nautilus.Properties.Resources.NewComponent;
        public override Guid ComponentGuid => new Guid("C0207AA8-F1AF-4606-9F3A-D6F724031C32");
    }
}
