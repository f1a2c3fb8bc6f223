/*
 * Builds vertical slats whose widths follow an image's brightness as seen from one view point, so
 * the slats together redraw the image from that point. SolveInstance first orders the base points
 * by their horizontal angle around the view point. It then gives each slat a seeded random lateral
 * direction and, from the angular gaps to its neighbours, a coverage width. Each slat is then
 * sampled up its height by casting rays from the view point through the sampler's colored mesh;
 * darker hits make the slat wider. The private SlatData records carry each slat's values from one
 * pass to the next.
 */
using System;
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using ELDEREX;

namespace Nautilus
{
    public class AnamorphicSlatComponent : GH_Component
    {
        public AnamorphicSlatComponent()
            : base("Anamorphic Slat Generator", "AnamorphSlat",
                "Reconstructs an image onto vertical rotated slats viewed from a specific focal point.",
                "Nautilus", "ImageColors")
        {
        }

        /// <summary>
        /// The component is hidden when the licence level reported by the shared licence singleton
        /// is below 3; otherwise it shows at the exposure given by the raw value 256.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get
            {
                if (SingletonLicence.Instance.GetLicenceLevel() < 3)
                {
                    return GH_Exposure.hidden;
                }
                return (GH_Exposure)256;
            }
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("ImageSampler", "ImgSampler", "PlaneImageSampler object", GH_ParamAccess.item);
            pManager.AddPointParameter("ViewPoint", "VP", "Observer point of view", GH_ParamAccess.item);
            pManager.AddPointParameter("Base Points", "Pts", "Start points for the vertical slat profiles", GH_ParamAccess.list);
            pManager.AddNumberParameter("Slat Height", "H", "Total height of the slats", GH_ParamAccess.item, 100.0);
            pManager.AddIntegerParameter("Samples Height", "N", "Number of sampling points along the height", GH_ParamAccess.item, 50);
            pManager.AddNumberParameter("Max Angle (deg)", "Ang", "Maximum random rotation angle around Z (+/- Deg)", GH_ParamAccess.item, 30.0);
            pManager.AddNumberParameter("Min Thickness", "Th", "Minimum half thickness", GH_ParamAccess.item, 1.0);
            pManager.AddIntegerParameter("Random Seed", "S", "Seed for random rotations", GH_ParamAccess.item, 1);
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Profile Curves Left", "CrvL", "Left boundary profile curves", GH_ParamAccess.list);
            pManager.AddCurveParameter("Profile Curves Right", "CrvR", "Right boundary profile curves", GH_ParamAccess.list);
            pManager.AddPointParameter("Sample Points", "SamplePts", "Sampled 3D points on the slats", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Brightness Values", "Bright", "Sampled brightness values (0.0 to 1.0)", GH_ParamAccess.tree);
            pManager.AddPlaneParameter("Planes", "P", "Slat alignment planes", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // --- Inputs ---
            GH_ObjectWrapper objImgSampler = null;
            Point3d viewPoint = Point3d.Unset;
            List<Point3d> basePoints = new List<Point3d>();
            double slatHeight = 100.0;
            int samplesHeight = 50;
            double maxAngle = 30.0;
            double minThickness = 1.0;
            int seed = 1;

            // The sampler, the view point and a non-empty base point list are required; if any is
            // missing the solve ends with no outputs set.
            if (!DA.GetData(0, ref objImgSampler) || objImgSampler == null) return;
            if (!DA.GetData(1, ref viewPoint)) return;
            if (!DA.GetDataList(2, basePoints) || basePoints.Count == 0) return;

            // Optional inputs keep the local defaults above when nothing is supplied.
            DA.GetData(3, ref slatHeight);
            DA.GetData(4, ref samplesHeight);
            DA.GetData(5, ref maxAngle);
            DA.GetData(6, ref minThickness);
            DA.GetData(7, ref seed);

            PlaneImageSampler sampler = objImgSampler.Value as PlaneImageSampler;
            if (sampler == null || sampler.ProcessedImage == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid PlaneImageSampler instance.");
                return;
            }

            // Each height fraction divides by samplesHeight - 1, so one sample would give 0/0 =
            // NaN heights; two is also the fewest points a profile polyline can use.
            if (samplesHeight < 2) samplesHeight = 2;

            // Built once and reused for every ray cast in the sampling loop.
            Mesh mesh = sampler.GetMeshColorOnVertex(null, true);
            Vector3d verticalZ = Vector3d.ZAxis;

            // Sort base points by angle from the viewpoint around Z-axis
            List<SlatData> rawSlats = new List<SlatData>();
            Random rnd = new Random(seed);

            // Sums the unit plan directions from the view point to each base point. The sum's
            // angle becomes the zero reference, so slat angles cluster around 0 instead of
            // straddling the ±π seam of Atan2. For directions of 170° and -170° the reference is
            // 180°, giving relative angles of -10° and +10°. Points straight above the view point
            // fail Unitize and add nothing. If the sum is zero, Atan2(0,0) makes the X axis the
            // reference.
            Vector3d meanDir = Vector3d.Zero;
            foreach (Point3d p in basePoints)
            {
                Vector3d d = p - viewPoint;
                d.Z = 0;
                if (d.Unitize()) meanDir += d;
            }
            double refAngle = Math.Atan2(meanDir.Y, meanDir.X);

            for (int i = 0; i < basePoints.Count; i++)
            {
                Point3d pt = basePoints[i];
                Vector3d dir = pt - viewPoint;
                // The angle is measured in the XY plane from the view point, relative to the mean
                // direction of the base points, and drives both the slat order and the angular
                // spacing below.
                double angle = Math.Atan2(dir.Y, dir.X) - refAngle;
                // Wraps the difference back into (-π, π]; in the example above, -350° becomes
                // +10°.
                if (angle > Math.PI) angle -= 2.0 * Math.PI;
                else if (angle <= -Math.PI) angle += 2.0 * Math.PI;
                rawSlats.Add(new SlatData { BasePt = pt, AngleFromVP = angle });
            }

            // Sort by decreasing angle: from max (left) to min (right)
            rawSlats.Sort((a, b) => b.AngleFromVP.CompareTo(a.AngleFromVP));

            // Compute axial rotations for each slat
            double maxAngleRad = RhinoMath.ToRadians(Math.Abs(maxAngle));
            for (int i = 0; i < rawSlats.Count; i++)
            {
                // SlatData is a class, so setting Lateral here updates the element held in
                // rawSlats.
                var slat = rawSlats[i];
                Vector3d dirVP = slat.BasePt - viewPoint;
                dirVP.Z = 0;
                double distH = dirVP.Length;
                dirVP.Unitize();

                // Lateral tangent vector (perpendicular to direction from VP in XY plane)
                Vector3d tangent = Vector3d.CrossProduct(dirVP, verticalZ);
                
                // Random rotation around Z
                double randAngle = (rnd.NextDouble() * 2.0 - 1.0) * maxAngleRad;
                // Starts perpendicular to the sight line in plan, then turns by a random angle in
                // [-maxAngle, +maxAngle). The Random is seeded, so the same seed and point order
                // reproduce the same rotations.
                Vector3d rotatedLateral = tangent;
                rotatedLateral.Rotate(randAngle, verticalZ);
                rotatedLateral.Unitize();

                slat.Lateral = rotatedLateral;
            }

            // Compute Angular Coverage Widths
            for (int i = 0; i < rawSlats.Count; i++)
            {
                var slat = rawSlats[i];
                Vector3d dirVP = slat.BasePt - viewPoint;
                dirVP.Z = 0;
                double distH = dirVP.Length;
                dirVP.Unitize();
                Vector3d tangent = Vector3d.CrossProduct(dirVP, verticalZ);

                double spacing;
                // A lone slat uses a fixed width. The end slats have one neighbour and take the
                // whole gap to it, and inner slats take half the gap between their two neighbours.
                // For sorted angles 0.2, 0.1 and -0.1 rad, the spacings are 0.1, 0.15 and 0.2.
                if (rawSlats.Count == 1)
                {
                    spacing = RhinoMath.ToRadians(2.0); // Default tiny angular width
                }
                else if (i == 0) // leftmost
                {
                    spacing = Math.Abs(rawSlats[0].AngleFromVP - rawSlats[1].AngleFromVP);
                }
                else if (i == rawSlats.Count - 1) // rightmost
                {
                    spacing = Math.Abs(rawSlats[i - 1].AngleFromVP - rawSlats[i].AngleFromVP);
                }
                else // intermediate
                {
                    spacing = Math.Abs(rawSlats[i - 1].AngleFromVP - rawSlats[i + 1].AngleFromVP) * 0.5;
                }

                // Arc length at the slat's plan distance, divided by how closely the rotated
                // lateral lines up with the plan tangent, so a turned slat is made wider to cover
                // the same span. At a distance of 1000 and a spacing of 0.01 rad the arc is 10; a
                // lateral turned 60° gives dot 0.5 and width 20. The 0.1 floor caps the widening
                // at ten times.
                double arcWidth = distH * spacing;
                double dotProd = Math.Abs(Vector3d.Multiply(tangent, slat.Lateral));
                
                if (dotProd < 0.1) dotProd = 0.1; // Avoid singularity when looking head-on
                
                slat.AngularCoverageWidth = arcWidth / dotProd;
            }

            List<Curve> curvesLeft = new List<Curve>();
            List<Curve> curvesRight = new List<Curve>();
            DataTree<Point3d> samplePts = new DataTree<Point3d>();
            DataTree<double> brightnessVals = new DataTree<double>();
            List<Plane> planes = new List<Plane>();

            // Construct slats and sample brightness
            for (int i = 0; i < rawSlats.Count; i++)
            {
                var slat = rawSlats[i];
                List<Point3d> ptsL = new List<Point3d>();
                List<Point3d> ptsR = new List<Point3d>();
                // Branch {i} matches the slat's place in the left-to-right order. Every slat has
                // at least two samples, so the curve and plane lists share the same indices.
                GH_Path path = new GH_Path(i);

                for (int j = 0; j < samplesHeight; j++)
                {
                    // Heights run from 0 at the first sample to slatHeight at the last; 50 samples
                    // over a height of 100 are spaced 100/49 apart.
                    double heightFraction = (double)j / (samplesHeight - 1);
                    double currentZ = heightFraction * slatHeight;

                    Point3d centerPt = slat.BasePt + verticalZ * currentZ;

                    // Sample brightness at centerPt
                    Ray3d ray = new Ray3d(viewPoint, centerPt - viewPoint);
                    // A ray that misses gives no positive t, so the brightness stays 1 and that
                    // height gets only minThickness.
                    double t = Rhino.Geometry.Intersect.Intersection.MeshRay(mesh, ray);
                    double brightness = 1.0; // Default to white background

                    if (t > 0)
                    {
                        Point3d hitPt = ray.PointAt(t);
                        // The hit point is turned into a MeshPoint so ColorAt can interpolate the
                        // vertex colors of the hit face.
                        MeshPoint meshPt = mesh.ClosestMeshPoint(hitPt, 0);
                        if (meshPt != null)
                        {
                            // Luma weights from Rec. 709; pure red gives 0.2126, and white gives
                            // 1.
                            System.Drawing.Color col = mesh.ColorAt(meshPt);
                            // Compute perceptual grayscale brightness [0,1]
                            brightness = (0.2126 * col.R + 0.7152 * col.G + 0.0722 * col.B) / 255.0;
                        }
                    }

                    // Darker samples widen toward the full coverage width. With a coverage of 20,
                    // brightness 0.25 gives 15, while brightness 1 gives minThickness.
                    double width = Math.Max(minThickness, slat.AngularCoverageWidth * (1.0 - brightness));
                    
                    // The two points sit half the width on either side along the rotated lateral,
                    // so the slat stays centred on the base point's vertical.
                    Point3d curPtL = centerPt - slat.Lateral * (width * 0.5);
                    Point3d curPtR = centerPt + slat.Lateral * (width * 0.5);

                    ptsL.Add(curPtL);
                    ptsR.Add(curPtR);

                    samplePts.Add(centerPt, path);
                    brightnessVals.Add(brightness, path);
                }

                if (ptsL.Count > 1)
                {
                    curvesLeft.Add(new PolylineCurve(ptsL));
                    curvesRight.Add(new PolylineCurve(ptsR));
                    // X axis along the slat's lateral and Y axis along world Z, so the plane lies
                    // in the slat's face.
                    planes.Add(new Plane(slat.BasePt, slat.Lateral, verticalZ));
                }
            }

            // Outputs
            DA.SetDataList(0, curvesLeft);
            DA.SetDataList(1, curvesRight);
            DA.SetDataTree(2, samplePts);
            DA.SetDataTree(3, brightnessVals);
            DA.SetDataList(4, planes);
        }

        /// <summary>
        /// Filled in stages: BasePt and AngleFromVP first, then Lateral, then AngularCoverageWidth.
        /// Each later pass reads what earlier ones set.
        /// </summary>
        private class SlatData
        {
            public Point3d BasePt;
            public double AngleFromVP;
            public Vector3d Lateral;
            public double AngularCoverageWidth;
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("EF81085D-1DDC-426F-859C-6C735055AD86");
    }
}
