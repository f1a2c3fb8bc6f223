/*
 * Builds a smooth distance field around atom sites for a Connolly or solvent-accessible surface
 * and outputs it as a Func<Point3d, double>. SolveInstance reads points or circles into two
 * index-aligned lists of centers and radii. It then sets a search radius, either computed or taken
 * from MR, and indexes each site in an RTree. The returned delegate captures the RTree, both lists
 * and the settings. For each query point it visits nearby sites, takes the distance to each center
 * minus that site's radius, and folds the results together with a cubic smooth minimum whose blend
 * width is twice the probe radius.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Grasshopper.Kernel.Parameters;
using ELDEREX;

namespace Nautilus.FieldScalar
{
    public class Scalar_Field_ConnollySurface : GH_Component
    {
        /// <summary>
        /// Both fields are set at the start of each solve and passed by reference to
        /// InputTools.List.
        /// </summary>
        private GH_Document GrasshopperDocument;
        private IGH_Component Component;

        public Scalar_Field_ConnollySurface()
          : base("Scalar Field Connolly Surface", "ConnollySDF",
              "Generates a smooth scalar field representing a Connolly / Solvent Accessible Surface using polynomial SMin blending.",
              "Nautilus", "Field Scalar")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Sites", "S", "Input sites as Points or Circles (Center = position, Radius = atom radius)", GH_ParamAccess.list);
            pManager.AddNumberParameter("Probe Radius", "PR", "Radius of the solvent probe (e.g., 1.4 for water)", GH_ParamAccess.item, 1.4);
            pManager.AddIntegerParameter("Distance Type", "DT", "0=Euclidean, 1=Manhattan, 2=Minkowski, 3=Chebyshev", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Minkowski Order", "p", "Order p for Minkowski distance (DT = 2)", GH_ParamAccess.item, 3.0);
            pManager.AddNumberParameter("Max Radius", "MR", "Maximum search radius for neighbor queries", GH_ParamAccess.item, 100.0);
            pManager.AddBooleanParameter("Auto Max Radius", "AMR", "If true, automatically computes search bounds from geometry", GH_ParamAccess.item, true);

            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("ScalarField", "SF", "Scalar Field as Delegate Func<Point3d, double>", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Component = this;
            GrasshopperDocument = OnPingDocument();

            var sitesRaw = new List<object>();
            if (!DA.GetDataList(0, sitesRaw) || sitesRaw.Count == 0) return;

            double probeRadius = 1.4;
            DA.GetData(1, ref probeRadius);

            int distTypeInt = 0;
            int typeIndex = 2;
            // When nothing is wired into Distance Type, InputTools.List is called for that input
            // with the four names in index order 0 to 3.
            if (Component.Params.Input[typeIndex].SourceCount == 0)
            {
                InputTools.List(
                    ref Component,
                    ref GrasshopperDocument,
                    typeIndex,
                    11f,
                    new List<string> { "Euclidean", "Manhattan", "Minkowski", "Chebyshev" });
            }
            DA.GetData(typeIndex, ref distTypeInt);
            // The value is clamped to 0..3 before the cast, so 7 becomes 3 (Chebyshev) and -2
            // becomes 0 (Euclidean).
            DistanceType distanceFunction = (DistanceType)Math.Max(0, Math.Min(3, distTypeInt));

            double minkowskiP = 3.0;
            DA.GetData(3, ref minkowskiP);

            double maxRadius = 100.0;
            DA.GetData(4, ref maxRadius);

            bool autoMaxRadius = true;
            DA.GetData(5, ref autoMaxRadius);

            // --- Extract Centers and Radii ---
            var centers = new List<Point3d>();
            var radii = new List<double>();

            foreach (var raw in sitesRaw)
            {
                if (raw == null) continue;
                var obj = raw;
                // Wrapped values are unwrapped first, so the Point3d and Circle checks see the
                // plain struct.
                if (obj is IGH_Goo goo) obj = goo.ScriptVariable();

                if (obj is Point3d pt)
                {
                    centers.Add(pt);
                    radii.Add(1.0);
                }
                else if (obj is Circle c)
                {
                    centers.Add(c.Center);
                    radii.Add(c.Radius);
                }
                else
                {
                    // Other types go through the converters, which try a circle before a point.
                    // Items that convert to neither are dropped without a message, which keeps
                    // centers and radii aligned.
                    Circle circle = Circle.Unset;
                    Point3d convPt = Point3d.Unset;
                    if (Grasshopper.Kernel.GH_Convert.ToCircle(obj, ref circle, GH_Conversion.Both))
                    {
                        centers.Add(circle.Center);
                        radii.Add(circle.Radius);
                    }
                    else if (Grasshopper.Kernel.GH_Convert.ToPoint3d(obj, ref convPt, GH_Conversion.Both))
                    {
                        centers.Add(convPt);
                        radii.Add(1.0);
                    }
                }
            }

            int siteCount = centers.Count;
            if (siteCount == 0) return;

            // --- Calculate Auto Radius ---
            if (autoMaxRadius)
            {
                var bb = BoundingBox.Empty;
                double maxAtomR = 0;
                for (int i = 0; i < siteCount; i++)
                {
                    bb.Union(centers[i]);
                    maxAtomR = Math.Max(maxAtomR, radii[i]);
                }
                // The auto radius replaces any MR input. Atoms up to 1.7 with a probe of 1.4 give
                // (1.7 + 1.4) * 3 = 9.3.
                maxRadius = (maxAtomR + probeRadius) * 3.0;
            }

            // Manhattan/Minkowski bounding box correction offset
            double minkowskiMultiplier = 1.0;
            if (distanceFunction == DistanceType.Manhattan || (distanceFunction == DistanceType.Minkowski && minkowskiP < 2.0))
            {
                // For Manhattan, or Minkowski with p below 2, the search radius is widened by
                // 1.732, so an MR of 100 becomes 173.2.
                minkowskiMultiplier = 1.732;
            }
            double searchExpand = maxRadius * minkowskiMultiplier;

            // --- Build RTree ---
            var rtree = new RTree();
            for (int i = 0; i < siteCount; i++)
            {
                var c = centers[i];
                // Each site's box is a cube whose half-size is at least the radius plus the probe.
                // When searchExpand is larger, the half-size is searchExpand.
                double r = Math.Max(radii[i] + probeRadius, searchExpand);
                var box = new BoundingBox(c.X - r, c.Y - r, c.Z - r, c.X + r, c.Y + r, c.Z + r);
                rtree.Insert(box, i);
            }

            // --- Polynomial cubic SMin function ---
            Func<double, double, double, double> sMin = (a, b, k) =>
            {
                // This is a cubic smooth minimum. With a = b = 1 and k = 2.8, h = 1 and the result
                // is 1 - 2.8/6 ≈ 0.533. Once |a - b| >= k, h = 0 and the plain minimum is
                // returned. A k of zero or less also gives the plain minimum and avoids dividing
                // by zero.
                if (k <= 0.0) return Math.Min(a, b);
                var h = Math.Max(k - Math.Abs(a - b), 0.0) / k;
                return Math.Min(a, b) - h * h * h * k * (1.0 / 6.0);
            };

            // --- Core Scalar Field ---
            Func<Point3d, double> scalarField = (Point3d pt) =>
            {
                // The running value starts at searchExpand, which is what a point with no nearby
                // sites returns. That start value also takes part in the blend.
                var sphere = new Sphere(pt, searchExpand);
                var connollyDist = searchExpand;
                double k = probeRadius * 2.0;

                rtree.Search(sphere, (sender, args) =>
                {
                    int idx = args.Id;
                    // The value is negative inside an atom and zero on its surface. Sites are
                    // folded in the order the RTree reports them.
                    var dist = DistancePoint3d.Calculate(pt, centers[idx], distanceFunction, minkowskiP) - radii[idx];
                    connollyDist = sMin(connollyDist, dist, k);
                });

                return connollyDist;
            };

            // Every solve builds a new RTree and new lists, so delegates handed out earlier keep
            // their own data.
            DA.SetData(0, scalarField);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.ScalarFieldConnolly;
        public override Guid ComponentGuid => new Guid("98543C0F-CC0A-46D2-900D-553EE7102462");
    }
}
