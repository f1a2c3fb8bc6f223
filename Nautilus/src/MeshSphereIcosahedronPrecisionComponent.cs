/*
 * Builds a subdivided-icosahedron sphere mesh through MeshTools.IcosahedronSphere, with detail set
 * by a geometric tolerance instead of a face count. The radius is cleaned up first, and the
 * tolerance is then held to at least 1e-5 times the radius. The single mesh is sent to the output.
 */
using System;
using System.Drawing;

using ELDEREX;

using Rhino.Geometry;

using Grasshopper.Kernel;
using Nautilus.Properties;

namespace Nautilus
{
    public class MeshSphereIcosahedronPrecisionComponent : GH_Component
    {
        public MeshSphereIcosahedronPrecisionComponent() : base("Icosahedron Mesh Precision", "IcoMesh", "Make a mesh sphere based on subdivided Icosahedron with a specified precision, no less than the 1e-5/radius", "Nautilus", "Mesh")
        {
        }

        // Exposure
        public override GH_Exposure Exposure { get { return GH_Exposure.primary; } }

        // Input Parameters
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddPlaneParameter("Plane", "P", "Plane used for the center of the sphere", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddNumberParameter("Radius", "R", "Main radius of sphere", GH_ParamAccess.item, 10);
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance or precision accepted fr the spehre", GH_ParamAccess.item, 0.01);
        }



        // Output Parameters
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Sphere", "S", "Subdivided Icosahedron Sphere", GH_ParamAccess.item);
        }




        // Main Execution Run
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Plane plane = Plane.WorldXY;
            DA.GetData(0, ref plane);

            double radius = 10.0;
            DA.GetData(1, ref radius);
            // The radius is fixed before the tolerance check, so the division below never sees
            // zero. A negative radius becomes its absolute value.
            if (radius == 0)
                radius = 1.0;
            if (radius < 0)
                radius = Math.Abs(radius);

            double precision = 0.01;
            DA.GetData(2, ref precision);
            // Zero, negative and very small tolerances all fall below the floor. Example: radius
            // 10 with tolerance 0.00005 gives a ratio of 5e-6, which is below 1e-5, so the
            // tolerance becomes 10 × 0.00001 = 0.0001 and a remark is shown.
            if (precision == 0 || precision / radius < 0.00001)
            {
                precision = radius * 0.00001;
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Precision/Tolerance is too low, set to :" + precision);
            }

            // This overload takes a double tolerance and derives the subdivision from it. The
            // face-count component uses the integer overload instead.
            Mesh meshSphere = MeshTools.IcosahedronSphere(plane, radius, precision);


            DA.SetData(0, meshSphere);
        }



        // Icon
        protected override Bitmap Icon
        {
            get
            {

                return Resources.MeshSphereIcosahedronComponent;

            }
        }

        // GUID
        public override Guid ComponentGuid
        {
            get { return new Guid("8BCDA137-43FD-4B7E-931C-A1920DC485D3"); }
        }
    }
}
