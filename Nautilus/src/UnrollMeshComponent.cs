/*
 * Flattens a mesh and carries curves, rivet lines and points onto the flat result. SolveInstance
 * first flattens the mesh with MeshFlatten only to test that flat mesh for self intersection. It
 * then attaches the optional geometry to a MeshUnroller, reads the source meshes and runs
 * PerformUnroll, which fills three trees that are emptied into plain lists. A licence level of
 * absolute value below 1 hides the component and its preview, and any level below 1 adds an error
 * message while the solve still runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using ELDEREX;
using Rhino.Geometry;

namespace Nautilus
{
    public class UnrollMeshComponent : GH_Component
    {
        protected override Bitmap Icon => Properties.Resources.UnrollMeshComponent;

        public UnrollMeshComponent()
            : base("Unroll Mesh", "UnrollMesh",
                "Unroll a mesh (with no inner points and triangular) and following geometry",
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
        /// Every input but the mesh is optional. SolveInstance reads them by position, 0 to 5, and
        /// falls back to empty lists, a distance of 20 or a tolerance of 0.1 when an input brings
        /// no data.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {

            pManager.AddMeshParameter("Mesh", "M", "Mesh with no inner points, no holes ...", GH_ParamAccess.item);
            pManager.AddCurveParameter("Curves", "C", "Curves associated with the mesh", GH_ParamAccess.list);
            pManager.AddLineParameter("Rivets lines", "R", "Rivets associated with the mesh", GH_ParamAccess.list);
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
            pManager.AddPointParameter("Rivets", "R", "Rivets positions", GH_ParamAccess.list);
            pManager.AddPointParameter("Points", "P", "Points flattened", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Is Self Intersection", "Si", "true is self intersection mesh", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // This test compares the raw level, without Math.Abs, so a negative level also raises
            // the error. The message does not stop the solve.
            if (SingletonLicence.Instance.GetLicenceLevel() < 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    "Licence < 1 => Component will output partial results");
            }

            Mesh mesh = null;
            double maximumDistance = 20;

            // Without a mesh the solve ends here and every output stays empty.
            if (!DA.GetData(0, ref mesh)) return;


            List<Curve> followingGeometry = new List<Curve>();
            if (!DA.GetDataList(1, followingGeometry))
            {
                followingGeometry = new List<Curve>();
            }

            List<Line> followingAxes = new List<Line>();
            if (!DA.GetDataList(2, followingAxes))
            {
                followingAxes = new List<Line>();
            }

           

            List<Point3d> followingPoints = new List<Point3d>();


            if (!DA.GetDataList(3, followingPoints))
            {
                followingPoints = new List<Point3d>();
            }

            // The parameter's own default of 1.0 normally supplies a value; 20 applies only when
            // GetData returns false, for example when the input is wired to empty data.
            if (!DA.GetData(4, ref maximumDistance))
            {
                maximumDistance = 20;
            }

            double tolerance = 0.1;
            DA.GetData(5, ref tolerance);


            
            // Output 5 is computed on a separate MeshFlatten result, not on the meshes produced by
            // the MeshUnroller below.
            bool isSelfIntersecting = MeshTools.IsFlatMeshSelfIntersecting(new MeshFlatten(mesh).GetMeshFlattened());

            // The tolerance input becomes the unroller's angle tolerance, and the maximum distance
            // also serves as its distance tolerance.
            double angleTolerance = tolerance;

            double distanceTolerance = maximumDistance;

            MeshUnroller meshUnroller = new MeshUnroller(mesh, angleTolerance, distanceTolerance, maximumDistance);

            meshUnroller.AddFollowingGeometry(followingGeometry);
            meshUnroller.AddFollowingRivetAxe(followingAxes);
            meshUnroller.AddFollowingPoint(followingPoints);
            meshUnroller.MaximumDistance = maximumDistance;



            DataTree<Curve> flatCurves = new DataTree<Curve>();
            DataTree<Point3d> flatRivets = new DataTree<Point3d>();
            DataTree<Point3d> flatPoints = new DataTree<Point3d>();


            // The source meshes are read before PerformUnroll runs and go straight to output 0.
            var flatFrom = meshUnroller.GetMeshesFrom();
            DA.SetDataList(0, flatFrom);

            // PerformUnroll returns the flattened meshes and fills the three trees passed in.
            // AllData then drops the branch structure, so outputs 2 to 4 are single lists in
            // branch order.
            var meshUnrolled = meshUnroller.PerformUnroll(flatCurves, flatRivets,flatPoints);
            DA.SetDataList(1, meshUnrolled);

            DA.SetDataList(2, flatCurves.AllData());
            DA.SetDataList(3, flatRivets.AllData());
            DA.SetDataList(4, flatPoints.AllData());

            DA.SetData(5, isSelfIntersecting);
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("8E00A450-FEC0-445A-BD0C-7FCD051E3EFE"); }
        }
    }
}
