/*
 * Converts the input geometry to a mesh, turns the second input into a scalar field (a constant 1
 * when none is given), then places circles whose radii follow that field between the field and
 * radius intervals. When onSrf is true the mesh surface is sampled by PoissonDiskSamplingObject.
 * Otherwise the mesh's bounding box is filled by PoissonDiskSamplerField3d, and only the circles
 * centred inside the mesh are kept when the mesh is closed. Each run ends by writing four
 * index-aligned outputs (points, normals, radii and circles) that are all derived from the same
 * result list.
 */
using Eto.Forms;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Threading.Tasks;
using Rhino.Geometry.Collections;
using GH_IO.Serialization;
using System.Resources;
using Nautilus.Properties;
using System.Collections.Concurrent;
using System.Drawing.Drawing2D;
using ELDEREX.Cloud;
using ELDEREX;
using Grasshopper.Kernel.Types;
namespace Nautilus.Populate
{
    public class PointsInVolumeFieldComponent1 : GH_Component
    {
        public PointsInVolumeFieldComponent1() : base("Populate in Field", "PointField", "Put points in a volume distance is calculated according to a field", "Nautilus", "Populate")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "G", "Geometry", GH_ParamAccess.item);
            // Whatever form arrives here is turned into a Func<Point3d, double> in SolveInstance
            // by GrasshopperTools.GetAgnosticScalarField.
            pManager.AddGenericParameter("ScalarField", "SF", "Scalar Field as \n" + "1: Delegate Func<Point3d, double> scalarField\n" +
                "2: Function as text with x, y and z variable\n" + "3) A number\n" + "4: A mesh with UV coordinates, just U will be used as a weight", GH_ParamAccess.item);
            pManager.AddIntervalParameter("Field Interval", "Fint", "Field interval, all values of the field that are outside will be clamped [0, 1]", GH_ParamAccess.item, new Interval(0, 1));
            pManager.AddIntervalParameter("Radius Interval", "Rint", "Radiuses interval [0.5 2]", GH_ParamAccess.item, new Interval(0.5, 2));
            pManager.AddIntegerParameter("nMax", "nMax", "Maximum number of points, you can augment it but it could be long!", GH_ParamAccess.item, 100000);
            pManager.AddIntegerParameter("nPoints", "nPoints", "N points for each test [1 1000], if clood is not homogeneous, augment it", GH_ParamAccess.item, 100);
            // Selects the branch in SolveInstance: surface sampling returns early, and volume
            // sampling runs only when this is false.
            pManager.AddBooleanParameter("On Surface", "onSrf", "if true it is on surface, if false in the volume", GH_ParamAccess.item, true);
        }

 

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "Points", "Points", GH_ParamAccess.list);
            pManager.AddVectorParameter("Normals", "Normals", "Normals", GH_ParamAccess.list);
            pManager.AddNumberParameter("Radiuses", "Radius", "Radiuses", GH_ParamAccess.list);
            pManager.AddCircleParameter("Circles", "C", "Circles", GH_ParamAccess.list);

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
            // GH_Conversion.Both allows primary and secondary conversions. If the conversion
            // fails, the component stops with an error and sets no outputs.
            if (!GH_Convert.ToMesh(obj, out meshObj, GH_Conversion.Both))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Not possible to convert geometry to mesh");
                return;
            }

            IGH_Goo goo = null;
            DA.GetData(1, ref goo);
            
            // The fallback when the input is empty or null: a constant field, so every point gets
            // the same weight.
            Func<Point3d, double> scalarField = (t) => 1.0;
                
            if (goo != null)
                scalarField = GrasshopperTools.GetAgnosticScalarField(goo, 1);




            Interval interval1 = new Interval(0, 1);
            DA.GetData(2, ref interval1);
            Interval interval2 = new Interval(.5, 2);
            DA.GetData(3, ref interval2);
            int nMax = 100000;
            DA.GetData(4, ref nMax);
            int nPoints = 30;
            DA.GetData(5, ref nPoints);
            bool onSrf = true;
            DA.GetData(6, ref onSrf);


            bool checkInside = true;
            // IsPointInside is used to filter only in volume mode and is only meaningful for a
            // closed mesh. An open mesh therefore keeps every point the sampler places in the
            // bounding box, while surface mode never needs closure.
            if (!meshObj.IsClosed && !onSrf)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Mesh is not closed, so just points for the bounding box");
                checkInside = false;
            }


            // The accurate, world-aligned box. In volume mode this box is the sampled domain, so
            // points can only be produced inside it.
            BoundingBox boundingBox = meshObj.GetBoundingBox(true);

            var volume = boundingBox.Volume;

            if (onSrf)
            {
                (List<Point3d> points, List<Vector3d> normals, List<double> radiuses) = new PoissonDiskSamplingObject(meshObj, scalarField, interval1, interval2).Generate(nMax, nPoints);
                DA.SetDataList(0, points);
                DA.SetDataList(1, normals);
                DA.SetDataList(2, radiuses);
                List<Circle> circles = new List<Circle>();
                for (int i = 0; i < points.Count; i++)
                {
                    // Each circle lies in the plane through its point, perpendicular to that
                    // point's normal, so it lies flat on the surface there.
                    circles.Add(new Circle(new Plane(points[i], normals[i]), radiuses[i]));
                }

                DA.SetDataList(3, circles);
                // Returning here keeps the volume branch from running and overwriting the four
                // outputs.
                return;
            }





            // The sampler works in the box and reports each sample as a circle whose Center is the
            // point and whose Radius comes from the field.
            PoissonDiskSamplerField3d poissonDiskSampler = new PoissonDiskSamplerField3d(new Box(boundingBox),scalarField , interval1,interval2);

            var circlesAtGoodDistance = poissonDiskSampler.Generate(nMax, nPoints) ;


            if (checkInside)
            {
                // A ConcurrentBag is needed because the Parallel.For body adds from several
                // threads. The kept circles end up in no fixed order.
                var circlesInBoxAtGoodDistanceInside = new ConcurrentBag<Circle>();
                Parallel.For(0, circlesAtGoodDistance.Count, j =>
                {
                    // The tolerance is 1% of the smallest radius, e.g. Rint [0.5, 2] gives 0.005.
                    // With strictlyInside true, centres lying within that distance of the surface
                    // are discarded.
                    if (meshObj.IsPointInside(circlesAtGoodDistance[j].Center, (interval2.Min / 100.0), true))
                    {
                        circlesInBoxAtGoodDistanceInside.Add(circlesAtGoodDistance[j]);
                    }
                });
                circlesAtGoodDistance = circlesInBoxAtGoodDistanceInside.ToList();
            }


            // All four outputs are projected from the same list, so index i in each refers to the
            // same circle even though the parallel filter reordered them.
            DA.SetDataList(0, circlesAtGoodDistance.Select(c => c.Center).ToList());
            DA.SetDataList(1, circlesAtGoodDistance.Select(c => c.Normal).ToList());
            DA.SetDataList(2, circlesAtGoodDistance.Select(c => c.Radius).ToList());
            DA.SetDataList(3, circlesAtGoodDistance);

        }



        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.populateField;
            }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("8E1F6CEA-32BF-44B0-8B07-4077FD5CF75B"); }
        }
    }
}
