/*
 * Flattens a mesh and carries curves, planes and points onto the flat result. It tests a separate
 * MeshFlatten result for self intersection and attaches the optional curves, planes and points to
 * a MeshUnroller. It then calls PerformUnroll twice: the plane overload fills the curve and plane
 * trees, and the point overload fills the point tree and supplies the meshes for output 1. The
 * trees are emptied into lists for the outputs. A licence level of absolute value below 1 hides
 * the component and its preview, and any level below 1 is reported as an error without stopping
 * the solve.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using ELDEREX;

namespace Nautilus
{
    public class UnrollMeshPlanesComponent : GH_Component
    {
        protected override Bitmap Icon => Properties.Resources.UnrollMeshComponent;

        public UnrollMeshPlanesComponent()
            : base("Unroll Mesh and planes", "UnrollMesh",
                "Unroll a mesh and following geometry and planes",
                "Nautilus", "Make")
        {
            
            // Setting Hidden here switches off the component's viewport preview from the moment it
            // is created.
            if (Math.Abs(SingletonLicence.Instance.GetLicenceLevel()) < 1)
            {
                Hidden = true;
            }
        }

        public override GH_Exposure Exposure
        {
            get
            {
                if (Math.Abs(SingletonLicence.Instance.GetLicenceLevel()) < 1)
                {
                    return GH_Exposure.hidden;
                }
                return GH_Exposure.primary;
            }
        }

        /// <summary>
        /// Only the mesh is required. SolveInstance reads these inputs by position, 0 to 5, and
        /// uses empty lists, a distance of 20 or a tolerance of 0.1 when an optional input has no
        /// data.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {

            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);
            pManager.AddCurveParameter("Curves", "C", "Curves associated with the mesh", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Planes", "Pl", "Planes associated with the mesh", GH_ParamAccess.list);
            pManager.AddPointParameter("Points", "P", "Points associated with the mesh",
                GH_ParamAccess.list);
            
            
            pManager.AddNumberParameter("Distance", "D", "Maximum distance to add geometry to the flattened mesh", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance ", GH_ParamAccess.item, 0.1);


            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
        }


        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh From", "Mfrom", "Mesh(es) used for the flattening", GH_ParamAccess.list);
            pManager.AddMeshParameter("Mesh Flattened", "Mflat", "Mesh(es) flattened", GH_ParamAccess.list);
            
            pManager.AddCurveParameter("Curves", "C", "Curves flattened", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Planes", "Pl", "Planes positions", GH_ParamAccess.list);
            pManager.AddPointParameter("Points", "P", "Points flattened", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Is Self Intersection", "Si", "true is self intersection mesh", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {

            // Unlike Exposure, this test has no Math.Abs, so a negative level also raises the
            // error; the solve continues either way.
            if (SingletonLicence.Instance.GetLicenceLevel() < 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    "Licence < 1 => Component will output partial results");
            }

            Rhino.Geometry.Mesh mesh = null;
            double maximumDistance = 20;

            if (!DA.GetData(0, ref mesh)) return;

            List<Rhino.Geometry.Curve> followingGeometry = new List<Rhino.Geometry.Curve>();
            DA.GetDataList(1, followingGeometry);

         
            List<Rhino.Geometry.Plane> followingPlanes = new List<Rhino.Geometry.Plane>();
            
            if (!DA.GetDataList(2, followingPlanes))
            {
                followingPlanes = new List<Rhino.Geometry.Plane>();
            }



            List<Rhino.Geometry.Point3d> followingPoints = new List<Rhino.Geometry.Point3d>();


            if (!DA.GetDataList(3, followingPoints))
            {
                followingPoints = new List<Rhino.Geometry.Point3d>();
            }

            // The parameter's default of 1.0 normally supplies the value; 20 is used only when
            // GetData returns false, such as for a wire carrying no data.
            if (!DA.GetData(4, ref maximumDistance))
            {
                maximumDistance = 20;
            }

            double tolerance = 0.1;
            DA.GetData(5, ref tolerance);

            
            
            // Output 5 comes from this separate MeshFlatten pass, not from either MeshUnroller
            // pass below.
            bool isSelfIntersecting = MeshTools.IsFlatMeshSelfIntersecting(new MeshFlatten(mesh).GetMeshFlattened());

            // The tolerance input becomes the angle tolerance, and the maximum distance doubles as
            // the distance tolerance given to the unroller.
            double angleTolerance = tolerance;

            double distanceTolerance = maximumDistance;

            MeshUnroller meshUnroller = new MeshUnroller(mesh, angleTolerance, distanceTolerance, maximumDistance);

            meshUnroller.AddFollowingGeometry(followingGeometry);
            meshUnroller.AddFollowingPlanes(followingPlanes);
            meshUnroller.AddFollowingPoint(followingPoints);
            meshUnroller.MaximumDistance = maximumDistance;



            DataTree<Rhino.Geometry.Curve> flatCurves = new DataTree<Rhino.Geometry.Curve>();
            DataTree<Rhino.Geometry.Plane> flatPlanes = new DataTree<Rhino.Geometry.Plane>();
            DataTree<Rhino.Geometry.Point3d> flatPoints = new DataTree<Rhino.Geometry.Point3d>();
            DataTree<Rhino.Geometry.Point3d> flatRivets = new DataTree<Rhino.Geometry.Point3d>();

            

            // The source meshes are taken before either unroll pass and written to output 0.
            var flatFrom = meshUnroller.GetMeshesFrom();

                DA.SetDataList(0, flatFrom);

            // This first pass fills the planes in flatPlanes, and its meshes are replaced by those of
            // the second call.
            var meshUnrolled = meshUnroller.PerformUnroll(flatCurves, flatPlanes, maximumDistance);


            // The second pass fills flatPoints and flatRivets; its curves repeat the first pass's,
            // so they go to a tree of their own. flatRivets is never output.
            meshUnrolled = meshUnroller.PerformUnroll(new DataTree<Rhino.Geometry.Curve>(), flatRivets, flatPoints);

            DA.SetDataList(1, meshUnrolled);

            // AllData drops the branch structure, so outputs 2 to 4 are single lists ordered by
            // branch.
            DA.SetDataList(2, flatCurves.AllData());
            // flatPlanes comes only from the first pass, and flatPoints only from the second.
            DA.SetDataList(3, flatPlanes.AllData());
            DA.SetDataList(4, flatPoints.AllData());

            DA.SetData(5, isSelfIntersecting);

        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("F1E7B1D0-CA08-4B83-BBA0-C3B8650D7A4A"); }
        }
    }
}
