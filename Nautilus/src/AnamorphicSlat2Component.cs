/*
 * Turns an image sampler into vertical slat profiles. For each base point it steps up a vertical
 * line and casts a ray from the view point through each step onto the sampler's colored mesh. It
 * reads the luminance where the ray hits and pushes that step sideways by an amount that grows as
 * the image gets darker. The colored mesh is built once per solve and shared by every ray. The
 * pushed points of one base point become a degree-3 interpolated curve and a plane at that base
 * point. The points and brightness values go to tree branches numbered by the base point's index,
 * and rays that miss the mesh leave no point.
 */
using System;
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System.Drawing;

namespace Nautilus
{
    public class AnamorphicSlat2Component : GH_Component
    {
        public AnamorphicSlat2Component()
          : base("Anamorphic Slat Generator", "AnamorphSlat",
              "Reconstructs an image onto vertical slats/profiles viewed from a specific focal point.",
              "Nautilus", "ImageColors")
        {
        }

        public override GH_Exposure Exposure
        {
            get
            {
                // The component is hidden from the toolbar when the licence level is below 3;
                // otherwise it is shown with a fixed exposure value.
                if (ELDEREX.SingletonLicence.Instance.GetLicenceLevel() < 3) return GH_Exposure.hidden;
                return (GH_Exposure)256;
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("ImageSampler", "ImgSampler", "PlaneImageSampler object", GH_ParamAccess.item);
            pManager.AddPointParameter("ViewPoint", "VP", "Observer point of view (perspective camera location)", GH_ParamAccess.item);
            pManager.AddPointParameter("Base Points", "Pts", "Start points for the vertical slat profiles", GH_ParamAccess.list);
            pManager.AddNumberParameter("Slat Height", "H", "Total height of the slats", GH_ParamAccess.item, 100.0);
            pManager.AddIntegerParameter("Samples Height", "N", "Number of sampling points along the height", GH_ParamAccess.item, 50);
            pManager.AddNumberParameter("Thickness Scale", "Thick", "Maximum depth/thickness offset created by brightness", GH_ParamAccess.item, 5.0);
            pManager.AddNumberParameter("Thickness Min", "MinThick", "Minimum thickness", GH_ParamAccess.item, 1.0);

            // Only height, sample count and the two thicknesses may be left unwired. The sampler,
            // view point and base points are required, and the solve returns without output when
            // any of them is missing or the point list is empty.
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Profile Curves", "Crvs", "Front/back profile curves representing the sculpted slats", GH_ParamAccess.list);
            pManager.AddPointParameter("Sample Points", "SamplePts", "Sampled 3D points on the slats", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Brightness Values", "Bright", "Sampled brightness values (0.0 to 1.0)", GH_ParamAccess.tree);
            pManager.AddPlaneParameter("Plane", "P", "Planes", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_ObjectWrapper gh_ps = null;
            Point3d view_point = Point3d.Unset;
            List<Point3d> base_pts = new List<Point3d>();
            double height = 100.0;
            int samples = 50;
            double thick_max = 5.0;
            double thick_min = 1.0;

            // 1. Input Retrieval
            if (!DA.GetData(0, ref gh_ps) || gh_ps == null) return;
            if (!DA.GetData(1, ref view_point)) return;
            if (!DA.GetDataList(2, base_pts) || base_pts.Count == 0) return;

            // Retrieve the optional parameters (if connected, these will override the defaults initialized above)
            DA.GetData(3, ref height);
            DA.GetData(4, ref samples);
            DA.GetData(5, ref thick_max);
            DA.GetData(6, ref thick_min);

            // Minimum thickness expressed as a fraction of the maximum thickness
            double min_ratio = thick_min / thick_max;

            // Extract sampler engine
            ELDEREX.PlaneImageSampler img_sampler = gh_ps.Value as ELDEREX.PlaneImageSampler;
            // The generic input must be a PlaneImageSampler with a processed image, or the solve
            // stops with an error. The min_ratio computed above is later used as the floor on
            // darkness: with thick_min 1 and thick_max 5 it is 0.2.
            if (img_sampler == null || img_sampler.ProcessedImage == null)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid PlaneImageSampler instance.");
                return;
            }

            // Guard against samples < 2
            if (samples < 2) samples = 2;

            // 2. Prepare Output Collections
            List<Curve> out_curves = new List<Curve>();
            DataTree<Point3d> out_pts = new DataTree<Point3d>();
            DataTree<double> out_bright = new DataTree<double>();
            List<Plane> out_planes = new List<Plane>();

            Vector3d z_dir = Vector3d.ZAxis; // Slats are assumed aligned vertically along Z (standing up)

            // Horizontal offset direction: cross product of the image plane normal with Z
            Vector3d plane_normal = Vector3d.CrossProduct(img_sampler.BasePlane.ZAxis, z_dir);
            // Crossing the image plane's normal with world Z gives a horizontal direction parallel
            // to the image plane; unitizing it makes thickness_offset a distance in model units.
            plane_normal.Unitize();

            // Acquire mesh with colors on vertices to sample brightness
            Mesh img_mesh = img_sampler.GetMeshColorOnVertex(null, true);

            // 3. Iterate through all base start points
            for (int p_idx = 0; p_idx < base_pts.Count; p_idx++)
            {
                Point3d start_pt = base_pts[p_idx];
                List<Point3d> slat_front_pts = new List<Point3d>();
                // Each base point writes to branch {p_idx}, so branch numbers match base point
                // indices even when some of its samples miss.
                GH_Path current_path = new GH_Path(p_idx);

                // Sample along height
                for (int s_idx = 0; s_idx < samples; s_idx++)
                {
                    // 3.1 Positional Height Parameter
                    double t = (double)s_idx / (samples - 1);
                    // t runs from 0 to 1 inclusive: with the default 50 samples, s_idx 49 gives t
                    // = 49/49 = 1, so the last sample sits at start_pt plus the full height.
                    // Samples was forced to at least 2 above, so samples - 1 is never zero.
                    Point3d sample_loc = start_pt + z_dir * (t * height);

                    // 3.2 Direction of viewing ray
                    Ray3d view_ray = new Ray3d(view_point, sample_loc - view_point);

                    // 3.3 Find intersection point with image mesh
                    double intersections = Intersection.MeshRay(img_mesh, view_ray);

                    // Intersection.MeshRay returns the ray parameter of the hit, or a negative
                    // value on a miss. Because the ray direction is sample_loc - view_point and is
                    // not unit length, parameter 1 is the sample itself, and values below 1 mean
                    // the mesh lies between the eye and the slat. The white default applies only
                    // when a hit gets no closest mesh point.
                    double brightness = 1.0; // default white if no vertex color can be sampled

                    // Samples whose ray misses the image mesh are skipped
                    if (intersections > 0)
                    {
                        // PointAt turns the hit parameter back into the hit position on the mesh.
                        Point3d hit_pt = view_ray.PointAt(intersections);

                        // Find closest mesh point to acquire the interpolated vertex color
                        MeshPoint m_pt = img_mesh.ClosestMeshPoint(hit_pt, 0.0);
                        // A maximum distance of 0 puts no distance limit on the search. The
                        // resulting mesh point carries the face location that ColorAt uses to
                        // interpolate the vertex colors.
                        if (m_pt != null)
                        {
                            // Color at the vertex (mesh has colors on vertex)
                            System.Drawing.Color col = img_mesh.ColorAt(m_pt);

                            // Calculate standard luminance brightness
                            brightness = (0.2126 * col.R + 0.7152 * col.G + 0.0722 * col.B) / 255.0;
                        }

                        // 3.4 Sculpt thickness offset horizontally: darker samples give thicker offsets
                        double thickness_offset = Math.Max(min_ratio, 1.0 - brightness) * thick_max;
                        // Brightness uses Rec. 709 luma weights, so pure red (255,0,0) gives
                        // 0.2126. With thick_max 5 and min_ratio 0.2, brightness 0.3 gives
                        // max(0.2, 0.7) × 5 = 3.5, and brightness 0.9 gives max(0.2, 0.1) × 5 =
                        // 1.0. This makes thick_min the smallest offset.
                        Point3d thickness_pt = sample_loc + plane_normal * thickness_offset;

                        // Store the reconstructed point
                        slat_front_pts.Add(thickness_pt);
                        // Each kept sample adds one point and one brightness to the same branch,
                        // so the two trees stay index-aligned within a branch.
                        out_pts.Add(thickness_pt, current_path);
                        out_bright.Add(brightness, current_path);
                    }
                }

                // 4. Construct curves from reconstructed points
                if (slat_front_pts.Count > 1)
                {
                    // The interpolated curve passes through the kept points in bottom-to-top
                    // order. Slats with fewer than two hits get neither a curve nor a plane.
                    Curve interpolated_crv = Curve.CreateInterpolatedCurve(slat_front_pts, 3);
                    Plane slat_plane = new Plane(start_pt, plane_normal);
                    // Planes and curves are added together, so their lists stay paired. After a
                    // skipped slat, however, their indices no longer match base point indices or
                    // tree branch numbers.
                    out_planes.Add(slat_plane);
                    out_curves.Add(interpolated_crv);
                }
            }

            // 5. Output assignments
            DA.SetDataList(0, out_curves);
            DA.SetDataTree(1, out_pts);
            DA.SetDataTree(2, out_bright);
            DA.SetDataList(3, out_planes);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return null;
            }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper identifies the component by this GUID in saved documents, so it must
            // stay fixed.
            get { return new Guid("C4A8D912-7E11-4B9A-8F52-3A1B9064EFE7"); }
        }
    }
}
