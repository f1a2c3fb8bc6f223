/*
 * Builds a field over circles taken as weighted sites. At a point it finds the two smallest power
 * values, each the squared distance to a center minus the squared radius, and returns half their
 * difference, which is 0 where two power cells meet. Circles go into an RTree with boxes whose
 * half-size is at least the search radius. Each evaluation searches a sphere of that radius around
 * the point. The delegate captures the circle list, the tree and the radius of its own solve.
 */
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;

using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Grasshopper.Kernel.Types.Transforms;

using Rhino;
using ELDEREX;
using Rhino.DocObjects.Custom;





namespace Nautilus.FieldScalar
{

    public class Scalar_Field_PowerDiagramDistance : GH_Component
    {
        public Scalar_Field_PowerDiagramDistance() : base("Scalar Field Power Diagram Distance", "PowerVoronoiSDF", "Generates a scalar field returning the distance to the nearest Power Diagram (Laguerre) cell frontier (0 at boundary).", "Nautilus", "xReplaced") { }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCircleParameter("Circles", "C", "Circles representing power sites (Center = position, Radius = weight)", GH_ParamAccess.list);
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
            // Fewer than two circles give a warning and no output, since a frontier needs two
            // sites.
            if (!DA.GetDataList(0, circles) || circles.Count < 2)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "At least 2 circles are required to calculate Power Diagram frontiers.");
                return;
            }

            double maxRadius = 100.0;
            DA.GetData(1, ref maxRadius);

            // false is kept only if no value is read; the input itself defaults to true.
            bool autoMaxRadius = false;
            DA.GetData(2, ref autoMaxRadius);

            // Example: radii 2 and 5 give a search radius of max(8, 20) = 20.
            if (autoMaxRadius)
            {
                maxRadius = 0.0;
                for (int e = 0; e < circles.Count; e++)
                {
                    maxRadius = Math.Max((circles[e].Radius * 4.0), maxRadius);
                }
            }

            RTree rtree = new RTree();
            for (int i = 0; i < circles.Count; i++)
            {
                Point3d center = circles[i].Center;
                // Example: a center at the origin with radius 3 and search radius 20 gives a box
                // from -20 to 20 on each axis.
                double r = Math.Max(circles[i].Radius, maxRadius);
                BoundingBox bbox = new BoundingBox(center.X - r, center.Y - r, center.Z - r, center.X + r, center.Y + r, center.Z + r);
                rtree.Insert(bbox, i);
            }

            Func<Point3d, double> scalarFieldFunc = (Point3d pt) =>
            {
                double minPower1 = double.MaxValue;
                double minPower2 = double.MaxValue;

                // Only sites whose enlarged box meets this sphere are visited.
                Sphere neighborSearchSphere = new Sphere(pt, maxRadius);
                rtree.Search(neighborSearchSphere, (object sender, RTreeEventArgs args) =>
                {
                    int circleIndex = args.Id;
                    Circle s = circles[circleIndex];
                    double dist = pt.DistanceTo(s.Center);
                    double power = dist * dist - s.Radius * s.Radius;

                    // Keeps the two smallest powers; example: 9, 4 and 16 in any order leave 4 and
                    // 9.
                    if (power < minPower1)
                    {
                        minPower2 = minPower1;
                        minPower1 = power;
                    }
                    else if (power < minPower2)
                    {
                        minPower2 = power;
                    }
                });

                // With fewer than two sites in reach, the search radius is returned as the far
                // value.
                if (minPower2 == double.MaxValue)
                {
                    return maxRadius;
                }

                // Example: powers 4 and 9 give 2.5; equal powers give 0, the cell frontier.
                return (minPower2 - minPower1) * 0.5;
            };

            DA.SetData(0, scalarFieldFunc);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.NewComponent;
        public override Guid ComponentGuid => new Guid("B6C8B9B1-2B01-4A00-A8DC-0807EF8420FA");
    }
}
