/*
 * Turns a list of points and circles into sites with a center and radius (0 for points) and
 * outputs a scalar field of one of five types, measured with one of four distance metrics. Sites
 * are indexed in an RTree with boxes whose half-size is at least the search reach. Each evaluation
 * searches a sphere of that reach and returns one of three results: a capped minimum signed
 * distance, a metaball density offset, or a frontier value from the two best site scores. When
 * Field Type, Distance Type, Auto Max Radius or Unitize have no source, InputTools helpers are
 * called for those inputs before they are read. The delegate captures the site lists and settings
 * of its own solve.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using Grasshopper;
using Grasshopper.Kernel.Data;
using ELDEREX;
using Nautilus;

namespace Nautilus.FieldScalar
{
    public class Scalar_Field_UnifiedSpatial : GH_Component
    {
        public Scalar_Field_UnifiedSpatial() : base(
            "Scalar Field Circles",
            "CsSDF",
            "Generates a spatial scalar field (Power Diagram, Voronoi, Additive Voronoi, Sphere SDF, or Multi-Metaball) supporting Points, Circles (Spheres) with customizable metrics.",
            "Nautilus", "Field Scalar")
        { }

        /// <summary>
        /// Set at the start of each solve and passed by reference to the InputTools helpers.
        /// </summary>
        GH_Document GrasshopperDocument;
        IGH_Component Component;
        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Sites", "S", "Input sites as Points, Circles (that represent spheres)", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Field Type", "FT", "0=Power Diagram : Generates a scalar field returning the distance to the nearest Power Diagram (Laguerre) cell frontier (0 at boundary)\n 1=Voronoi Frontier : Generates a scalar field returning the distance to the nearest Voronoi cell frontier (0 at the boundary)\n 2=Additive Voronoi (use the radius of circle for weighted Voronoi),\n 3=Sphere Signed Distance : Generates a scalar field returning the signed distance to the nearest sphere boundary\n4=Metaball Blend", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("Distance Type", "DT", "0=Euclidean, 1=Manhattan, 2=Minkowski, 3=Chebyshev", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Minkowski Order", "p", "Order p for Minkowski distance (DT = 2)", GH_ParamAccess.item, 3.0);
            pManager.AddNumberParameter("Max Radius", "MR", "Maximum search radius for neighbor queries", GH_ParamAccess.item, 100.0);
            pManager.AddBooleanParameter("Auto Max Radius", "AMR", "If true, automatically computes search bounds from geometry", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Unitize", "Unit", "if true unitize the result, just for Voronoi style result, Field Type =0, 1 and 2", GH_ParamAccess.item, true);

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

        /// <summary>
        /// Values match the Field Type integer; the solve clamps the input into 0 to 4 before
        /// casting.
        /// </summary>
        public enum FieldType
        {
            PowerDiagram = 0,
            VoronoiFrontier = 1,
            AdditiveWeightedVoronoi = 2,
            SphereSignedDistance = 3,
            MetaballBlend = 4
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<object> inputGeometries = new List<object>();
            // Having no sites ends the solve without a message.
            if (!DA.GetDataList(0, inputGeometries) || inputGeometries.Count == 0)
            {
                return;
            }
            Component = this;
            GrasshopperDocument = OnPingDocument();
            // toggleListCount carries the index of the input each InputTools call works on: 1, 2,
            // 5 and 6 below.
            int toggleListCount = 1;
            if (Component.Params.Input[1].SourceCount == 0)
            {
                InputTools.List(ref Component, ref GrasshopperDocument, toggleListCount, 11, new List<string>() { "Power Diagram", "Voronoi Frontier","Additive Voronoi", "Sphere Signed Distance","Metaball Blend"});
            }
            int ft = 0;
            DA.GetData(1, ref ft);
            // Out-of-range values clamp: 7 becomes 4 (MetaballBlend) and -1 becomes 0
            // (PowerDiagram).
            FieldType fieldType = (FieldType)Math.Max(0, Math.Min(4, ft));

            toggleListCount = 2;
            if (Component.Params.Input[2].SourceCount == 0)
            {
                InputTools.List(ref Component, ref GrasshopperDocument, toggleListCount, 11, new List<string>() { "Euclidean", "Manhattan", "Minkowski", "Chebyshev" });
            }
            int dt = 0;
            DA.GetData(2, ref dt);
            // Clamped the same way into 0 to 3 before casting to DistanceType.
            DistanceType distanceType = (DistanceType)Math.Max(0, Math.Min(3, dt));

            double minkowskiOrder = 3.0;
            DA.GetData(3, ref minkowskiOrder);

            double maxRadius = 100.0;
            DA.GetData(4, ref maxRadius);

            bool autoMaxRadius = true;
            toggleListCount = 5;
            if (Component.Params.Input[5].SourceCount == 0)
            {
                InputTools.ToggleButton(ref Component, ref GrasshopperDocument, toggleListCount, 11, autoMaxRadius);
            }
            DA.GetData(5, ref autoMaxRadius);

            

            bool unitize = true;
            toggleListCount = 6;
            if (Component.Params.Input[6].SourceCount == 0)
            {
                InputTools.ToggleButton(ref Component, ref GrasshopperDocument, toggleListCount, 11, unitize);
            }
            DA.GetData(6, ref unitize);


            // 1. Parse inputs into unified sites list: center and radius
            List<Point3d> centers = new List<Point3d>();
            List<double> radii = new List<double>();

            // centers and radii are filled in step, so one index names one site. Null items and
            // items that are neither points nor circles are skipped without a message.
            for (int i = 0; i < inputGeometries.Count; i++)
            {
                object obj = inputGeometries[i];
                if (obj == null) continue;

                // Unwrap Grasshopper goo if present
                if (obj is IGH_Goo goo)
                {
                    // Unwraps goo to its plain value so the type checks below can match Point3d or
                    // Circle.
                    obj = goo.ScriptVariable();
                }

                if (obj is Point3d pt)
                {
                    centers.Add(pt);
                    radii.Add(0.0);
                }
                else if (obj is Circle c)
                {
                    centers.Add(c.Center);
                    radii.Add(c.Radius);
                }
                else
                {
                    // Try direct conversion fallback
                    Circle cir = Circle.Unset;
                    Point3d p3d = Point3d.Unset;
                    // Conversion tries a circle before a point, so an item that converts to both
                    // becomes a circle site.
                    if (GH_Convert.ToCircle(obj, ref cir, GH_Conversion.Both))
                    {
                        centers.Add(cir.Center);
                        radii.Add(cir.Radius);
                    }
                    else if (GH_Convert.ToPoint3d(obj, ref p3d, GH_Conversion.Both))
                    {
                        centers.Add(p3d);
                        radii.Add(0.0);
                    }
                }
            }

            int count = centers.Count;
            if (count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No valid Point or Circle geometry found.");
                return;
            }

            // Sphere Signed Distance works with a single site; the other types compare the two
            // nearest scores and need two.
            if (fieldType != FieldType.SphereSignedDistance && count < 2)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "At least 2 sites are required for cellular/frontier diagram types.");
                return;
            }

            // 2. Compute parameters
            if (autoMaxRadius)
            {
                // Starts empty so the first Union sets the box to the first center.
                BoundingBox allBbox = BoundingBox.Empty;
                double maxR = 0.0;
                for (int i = 0; i < count; i++)
                {
                    allBbox.Union(centers[i]);
                    // This is the largest radius times 4. Outside Voronoi it is multiplied by 4
                    // again and compared with a tenth of the centers' box diagonal. Example:
                    // largest radius 2 and diagonal 100 give max(32, 10) = 32. A single point site
                    // gives 0.
                    maxR = Math.Max(maxR, radii[i] * 4.0);
                }
                if (fieldType == FieldType.VoronoiFrontier)
                {
                    // Voronoi ignores radii and uses half of the diagonal. Example: diagonal 50
                    // gives 25.
                    maxRadius = allBbox.Diagonal.Length / 2.0;
                }
                else
                    maxRadius = Math.Max(maxR * 4.0, allBbox.Diagonal.Length / 10.0);
            }

            double p = 1.0;
            // About √3, the largest ratio of 3D Manhattan to Euclidean length, widens the reach
            // for Manhattan and for Minkowski orders below 2. Example: search radius 10 gives a
            // reach of 17.32.
            if (distanceType == DistanceType.Manhattan || (distanceType == DistanceType.Minkowski && minkowskiOrder < 2.0))
            {
                p = 1.732;
            }

            double searchExpand = maxRadius * p;

            // 3. Spatial Index Construction
            RTree rtree = new RTree();
            for (int i = 0; i < count; i++)
            {
                Point3d center = centers[i];
                // A radius larger than the reach widens the box to cover the whole circle.
                double r = Math.Max(radii[i], searchExpand);
                BoundingBox bbox = new BoundingBox(center.X - r, center.Y - r, center.Z - r, center.X + r, center.Y + r, center.Z + r);
                rtree.Insert(bbox, i);
            }

            // 4. Scalar Field Delegate
            Func<Point3d, double> scalarFieldFunc = (Point3d pt) =>
            {
                // Every call builds its own sphere and accumulators, so evaluations share no state
                // beyond the captured inputs.
                Sphere neighborSearchSphere = new Sphere(pt, searchExpand);

                if (fieldType == FieldType.SphereSignedDistance)
                {
                    // The cap is maxRadius, not the wider reach, so results never exceed it.
                    double minSignedDist = maxRadius;
                    rtree.Search(neighborSearchSphere, (object sender, RTreeEventArgs args) =>
                    {
                        int idx = args.Id;
                        double dist = DistancePoint3d.Calculate(pt, centers[idx], distanceType, minkowskiOrder);
                        // Example: a point 5 from a center of radius 3 gives 2; points inside give
                        // negative values.
                        double signedDist = dist - radii[idx];
                        if (signedDist < minSignedDist)
                        {
                            minSignedDist = signedDist;
                        }
                    });
                    return minSignedDist;
                }
                else if (fieldType == FieldType.MetaballBlend)
                {
                    double densitySum = 0.0;
                    rtree.Search(neighborSearchSphere, (object sender, RTreeEventArgs args) =>
                    {
                        int idx = args.Id;
                        // The radius is floored at 0.001 so point sites, with radius 0, don't
                        // divide by zero; their influence then covers only that tiny radius.
                        double r = Math.Max(radii[idx], 0.001);
                        double dist = DistancePoint3d.Calculate(pt, centers[idx], distanceType, minkowskiOrder);
                        double qy = dist / r;
                        if (qy < 1.0)
                        {
                            // Smooth falloff (1 - q²)³ is 1 at the center and 0 at the radius;
                            // example: q = 0.5 gives 0.75³ ≈ 0.42.
                            double one_minus_q2 = 1.0 - qy * qy;
                            densitySum += one_minus_q2 * one_minus_q2 * one_minus_q2;
                        }
                    });
                    // Negative where summed density exceeds 0.5; example: at a lone center the
                    // field is -0.5.
                    return 0.5 - densitySum;
                }
                else
                {
                    double v1 = double.MaxValue;
                    double v2 = double.MaxValue;

                    rtree.Search(neighborSearchSphere, (object sender, RTreeEventArgs args) =>
                    {
                        int idx = args.Id;
                        double dist = DistancePoint3d.Calculate(pt, centers[idx], distanceType, minkowskiOrder);

                        // A lower score means a closer site. Example with distance 5 and radius 3:
                        // power 16, Voronoi 5, additive 2.
                        double score = 0.0;
                        switch (fieldType)
                        {
                            case FieldType.PowerDiagram:
                                score = dist * dist - radii[idx] * radii[idx];
                                break;
                            case FieldType.VoronoiFrontier:
                                score = dist;
                                break;
                            case FieldType.AdditiveWeightedVoronoi:
                                score = dist - radii[idx];
                                break;
                        }

                        // Keeps the two smallest scores, with v1 ≤ v2 after any order of hits.
                        if (score < v1)
                        {
                            v2 = v1;
                            v1 = score;
                        }
                        else if (score < v2)
                        {
                            v2 = score;
                        }
                    });

                    // Fewer than two sites within reach give the far value: 1 when unitized, else
                    // maxRadius, the cap that the sphere distance uses too.
                    if (v2 == double.MaxValue) return unitize ? 1.0 : maxRadius;

                    // Half the gap between the two best scores, which is 0 on a frontier.
                    if (!unitize) return (v2 - v1) * 0.5;

                    double denom = Math.Abs(v2) + Math.Abs(v1);
                    if (denom < 1e-9) return 0.0; // Point exactly on boundary or zero weights

                    // Example: v1 = 4 and v2 = 9 give 5 / 13 ≈ 0.38; v1 = -5 and v2 = 3 give 8 / 8
                    // = 1. The clamp keeps results in [0, 1].
                    return Math.Max(0.0, Math.Min(1.0, (v2 - v1) / denom));
                }
            };

            DA.SetData(0, scalarFieldFunc);
        }

        public override Guid ComponentGuid => new Guid("09264D02-7C05-47B3-BF08-30A2D5D27B74");

        protected override System.Drawing.Bitmap Icon => Nautilus.Properties.Resources.ScalarFieldCircle;
    }
}
