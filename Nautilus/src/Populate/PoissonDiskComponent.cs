/*
 * Groups planar curves into regions, each an outer border plus holes, using
 * PrintTools.SortCurves3D_2, then fills every region with points by PoissonDiskSampler, aiming to
 * keep points at least Radius apart and Offset away from the border. The count and try limits are
 * clamped before sampling starts. Sampling runs either sequentially or with Parallel.For over
 * regions, and both paths put each region's points in its own branch of a DataTree. The grouped
 * curves, polylines and planes from the sorting step are output alongside the points so the
 * branches can be matched to their regions.
 */
using Eto.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using ELDEREX;
using ELDEREX.Cloud;
using Nautilus.Properties;
using Rhino.Geometry;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;


namespace Nautilus.Populate
{
    public class PoissonDiskComponent : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the PoissonDiskComponent class.
        /// </summary>
        public PoissonDiskComponent()
          : base("Points in 2D Region", "Point2DRegion",
              "Group curves by border and holes, then put points inside using a radius as population criteria, uses Bridson's Poisson Disk Sampling (limited to 10 000 points)",
              "Nautilus", "Populate")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.primary;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "C", "Planar curves", GH_ParamAccess.list);

            // One value serves two roles: it is the grouping tolerance for SortCurves3D_2 and the
            // tolerance handed to each PoissonDiskSampler.
            pManager.AddNumberParameter("Tolerance", "T", "Position Tolerance and used to transform curve to polyline", GH_ParamAccess.item, .05);
            pManager.AddAngleParameter("AngleTolerance", "A", "Angle Tolerance for the plane", GH_ParamAccess.item, 0.01);
            pManager.AddNumberParameter("Radius", "R", "Radius for point sampling, all points will be at more than radius from each other", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Offset", "O", "Offset distance that is used to put points away from border", GH_ParamAccess.item, 0);
            // Passed unchanged to each PoissonDiskSampler as its last argument.
            pManager.AddNumberParameter("Clipper", "Clipper", "Clipper tolerance Inverse of scale", GH_ParamAccess.item, 0.01);
            pManager.AddIntegerParameter("nMax", "nM", "MAximum number of points, 10 000 by default [1, 1 000 000] "
, GH_ParamAccess.item, 10000);
            pManager.AddIntegerParameter("nTries", "nT", "MAximum number of tryes [1, 100]", GH_ParamAccess.item, 30);
            pManager.AddBooleanParameter("Parallel", "Parallel", "If true parallel calculation", GH_ParamAccess.item, false);


        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "C", "Curves grouped by plane and region, curve will be oriented like in Clipper1, Counter Clockwize for the border, Clockwize for holes (hidden) ", GH_ParamAccess.tree);
            pManager.HideParameter(0);
            pManager.AddCurveParameter("Polylines", "P", "Polyline grouped by plane and region, curve will be oriented like in Clipper1, Counter Clockwize for the border, Clockwize for holes (hidden) ", GH_ParamAccess.tree);
            pManager.HideParameter(1);
            pManager.AddPlaneParameter("Planes", "Plane", "Planes for each region (hidden)", GH_ParamAccess.tree);
            pManager.HideParameter(2);

            pManager.AddPointParameter("Points", "Points", "Points", GH_ParamAccess.tree);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Curve> curves = new List<Curve>();
            if (!DA.GetDataList(0, curves)) { return; }
            double tolerance = 0.05;
            DA.GetData(1, ref tolerance);
            double angleTolerance = 0.01;
            DA.GetData(2, ref angleTolerance);
            // Grasshopper lets the user flag an angle input as degrees. In that case the value is
            // converted to radians before grouping, e.g. 1 degree becomes about 0.01745.
            if ((Params.Input[2] as Param_Number).UseDegrees)
                angleTolerance = Rhino.RhinoMath.ToRadians(angleTolerance);
            double radius = 5;
            DA.GetData(3, ref radius);
            double offset = 0;
            DA.GetData(4, ref offset);
            double toleranceClipper = 0.01;
            DA.GetData(5, ref toleranceClipper);

            int nMAx = 10000;
            DA.GetData(6, ref nMAx);
            // Clamps the count to [1, 1 000 000], e.g. 0 becomes 1 and 2 000 000 becomes 1 000
            // 000.
            nMAx = Math.Max(1, Math.Min(1000000, nMAx));


            int nTries = 30;
            DA.GetData(7, ref nTries);
            // Clamps tries to [1, 100], so a zero or negative input still gives one try per
            // sample.
            nTries = Math.Max(1, Math.Min(100, nTries));
            bool parallel = false;
            DA.GetData(8, ref parallel);

            // Item1 holds the curves of each region, Item2 the matching polylines and Item3 one
            // plane per region. Sampling reads only Item1, and the other two are just passed to
            // the outputs.
            Tuple<List<List<Curve>>, List<List<Polyline>>, List<Plane>> result = PrintTools.SortCurves3D_2(curves, tolerance, angleTolerance);


            DataTree<Point3d> points = new DataTree<Point3d>();
            if (parallel)
            {
                // One slot per region lets each thread write only its own index without locking.
                // Filling the tree afterwards in index order keeps branch order independent of
                // which thread finishes first.
                var tab_lst_points = new List<Point3d>[result.Item1.Count];
                Parallel.For(0, result.Item1.Count, j =>
                {
                    List<Curve> curveSet = result.Item1[j];
                    // Empty region lists are skipped, so their slot in the array stays null.
                    if (curveSet.Count > 0)
                    {
                        List<Curve> holes = new List<Curve>();
                        if (curveSet.Count > 1)
                        {
                            // Index 0 is taken as the outer border and every later curve in the
                            // set as a hole; the grouping step is what makes that ordering hold.
                            for (int i = 1; i < curveSet.Count; i++)
                                holes.Add(curveSet[i]);
                        }
                        PoissonDiskSampler poissonDisk = new PoissonDiskSampler(curveSet[0], holes, radius, tolerance, offset, toleranceClipper);

                        // Every region gets the same nMAx and nTries limits, so the point cap
                        // applies per region, not to the whole output.
                        tab_lst_points[j] = poissonDisk.Generate(nMAx, nTries);
                    }

                });
                // In the parallel path the branch number equals the region index in Item1.
                for (int i = 0; i < tab_lst_points.Length; i++)
                {
                    points.AddRange(tab_lst_points[i], new GH_Path(i));
                }
            }
            else
            {
                // In the sequential path the counter only advances for non-empty regions, so when
                // empty regions exist the branch numbers can differ from the region indices used
                // by the curve, polyline and plane outputs.
                int counter = 0;
                foreach (var curveSet in result.Item1)
                {
                    if (curveSet.Count > 0)
                    {
                        List<Curve> holes = new List<Curve>();
                        if (curveSet.Count > 1)
                        {
                            for (int i = 1; i < curveSet.Count; i++)
                                holes.Add(curveSet[i]);
                        }

                        PoissonDiskSampler poissonDisk = new PoissonDiskSampler(curveSet[0], holes, radius, tolerance, offset, toleranceClipper);


                        points.AddRange(poissonDisk.Generate(nMAx, nTries), new GH_Path(counter));

                        counter++;
                    }

                }
            }
            // These three outputs come straight from the sorting step and are identical whichever
            // path was used.
            DA.SetDataTree(0, result.Item1.ListOfListsToDataTree());
            DA.SetDataTree(1, result.Item2.ListOfListsToDataTree());
            DA.SetDataTree(2, result.Item3.ListToDataTree());

            DA.SetDataTree(3, points);
        }
        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.PointsIn2Dregion;
            }
        }
        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("6866C2AF-5C93-4E35-AF4E-6ABC2E63E695"); }
        }
    }
}
