/*
 * Builds a sphere mesh from a subdivided icosahedron through MeshTools.IcosahedronSphere. The
 * sphere is centred on the given plane, with a given radius and an approximate target face count.
 * SolveInstance cleans up the radius and caps the face count before the call, then outputs the
 * single mesh.
 */
using System;
using System.Drawing;

using Grasshopper.Kernel;
using ELDEREX;
using Rhino.Geometry;
using Nautilus.Properties;

namespace Nautilus
{
    public class MeshSphereIcosahedronComponent : GH_Component
    {
        public MeshSphereIcosahedronComponent() : base("Icosahedron Mesh", "IcoMesh", "Make a mesh sphere based on subdivided Icosahedron", "Nautilus", "Mesh")
        {
        }

        // Exposure
        public override GH_Exposure Exposure { get { return GH_Exposure.primary; } }

        // Input Parameters
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddPlaneParameter("Plane", "P", "Plane used for the center of the sphere", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddNumberParameter("Radius", "R", "Main radius of sphere", GH_ParamAccess.item, 10);
            pManager.AddIntegerParameter("Number of faces", "N", "Approximate number of faces [20, 5 242 880]", GH_ParamAccess.item, 100);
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
            // A zero radius becomes 1 and a negative one becomes its absolute value, so -4 becomes
            // 4. The mesh builder only ever receives a positive radius.
            if (radius == 0)
                radius = 1.0;
            if (radius < 0)
                radius = Math.Abs(radius);

            int numberOfFaces = 100;
            DA.GetData(2, ref numberOfFaces);
            // Face counts above the cap are clamped and a remark is shown. Nothing is checked at
            // the low end; values below 20 pass straight to IcosahedronSphere.
            if (numberOfFaces > 5242881)
            {
                numberOfFaces = 5242881;
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "number of faces limited to 5 242 880 faces");
            }

            // This overload takes an integer face count. The precision component calls the
            // overload that takes a double tolerance instead.
            Mesh meshSphere = MeshTools.IcosahedronSphere(plane, radius, numberOfFaces);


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
            get { return new Guid("36771607-D49F-4B01-BF47-1C2E128225E6"); }
        }
    }
}
