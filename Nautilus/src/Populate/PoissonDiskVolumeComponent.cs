/*
 * Fills a closed mesh with points spaced by a radius. It seeds the mesh's bounding box with many
 * random points, thins them by radius using an RTree, and keeps only those strictly inside the
 * mesh. If the box would hold more than limit radius-sized cubes, the radius is enlarged before
 * seeding so the point count stays bounded.
 */
using System;
using Eto.Forms;
using Grasshopper.Kernel;
using Rhino.Geometry;
using ELDEREX;
using Grasshopper.Kernel.Data;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using ELDEREX.Cloud;
using Grasshopper.Kernel.Types;

namespace Nautilus.Populate
{
    public class PoissonDiskVolumeComponent : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the PoissonDiskVolumeComponent class.
        /// </summary>
        public PoissonDiskVolumeComponent()
          : base("Points in Volume", "PointVolume",
              "Description",
              "Nautilus", "xTest")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "G", "Geometry ", GH_ParamAccess.item);
            pManager.AddNumberParameter("Radius", "R", "Radius for point sampling, all points will be at more than radius from each other", GH_ParamAccess.item, 1);
            //input 3
            pManager.AddIntegerParameter("N", "Number", "If number of points not Zero, ,the  tool will try to output the numbver of points", GH_ParamAccess.item, 0);

            pManager.AddIntegerParameter("limit", "limit", "Maximum number of points, you can augment it but it could be long!", GH_ParamAccess.item, 100000);
            // Multiplies the seed count. More seeds per radius-sized cube give the thinning step
            // more candidates to choose from.
            pManager.AddIntegerParameter("coeff", "coeff", "coeff [1? 100@] TO REMOVE", GH_ParamAccess.item, 30);


        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "Points", "Points", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_GeometricGoo obj = null;
            if (!DA.GetData(0, ref obj)) return;
            //input 1

            Mesh meshObj = null;
            if (!Grasshopper.Kernel.GH_Convert.ToMesh(obj, out meshObj, Grasshopper.Kernel.GH_Conversion.Both))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Not possible to convert geometry to mesh");
                return;
            }

            // A closed mesh is required because the final filter relies on IsPointInside. Open
            // meshes stop the component with an error.
            if (!meshObj.IsClosed)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Mesh is not closed");
                return;
            }
            double radius = 1;
            DA.GetData(1, ref radius);
            int n = 0;
            DA.GetData(2, ref n);
            int limit = 100000;
            DA.GetData(3, ref limit);

            int coeff = 30;
            DA.GetData(4, ref coeff);

            var bboxform = meshObj.GetBoundingBox(true);
            var volume = bboxform.Volume;

            // The volume divided by radius cubed is the number of radius-sized cubes in the box.
            // For example, a volume of 1000 with radius 1 and limit 100 gives a ratio of 1000, so
            // the radius becomes (1000/100)^0.333 ≈ 2.15.
            if ((volume / (radius * radius * radius)) > limit)
            {
                radius = System.Math.Pow(volume / limit, 0.333);
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Limit of points reaches, Radius changed to " + radius.ToString());
            }
            // Continuing that example: 1000 / 2.15^3 ≈ 100 after truncation, and with coeff 30
            // that gives 3000 seeds.
            int n_pts_seeds = (int)(bboxform.Volume / (radius * radius * radius));
            n_pts_seeds *= coeff;


            // Seeds are scattered over the whole world-aligned box, so points outside the mesh are
            // expected and removed later.
            Point3d[] seeds = Point3dTools.FastPopulateBox(new Box(bboxform), n_pts_seeds);
            // Only the thinned points go on to the inside test, so the radius spacing is applied
            // before the mesh filter.
            var pointsInBoxAtGoodDistance = Point3dTools.ThinPoissonPointsWithRTree(seeds, radius);
            // The inside-test tolerance scales with spacing, e.g. radius 2 gives 0.002.
            double tolerance = radius / 1000.0;
            var pointsInBoxAtGoodDistanceInside = new ConcurrentBag<Point3d>();
            // Inside tests run concurrently, and the bag collects the results in no fixed order,
            // so the output point order can change between runs.
            Parallel.For(0, pointsInBoxAtGoodDistance.Count, j =>
            {
                if (meshObj.IsPointInside(pointsInBoxAtGoodDistance[j], tolerance, true))
                {
                    pointsInBoxAtGoodDistanceInside.Add(pointsInBoxAtGoodDistance[j]);
                }
            });




            DA.SetDataList(0, pointsInBoxAtGoodDistanceInside);
        }



        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.NewComponent;
            }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("76BCE788-2333-4262-A53B-4D37D0B5F386"); }
        }
    }
}
