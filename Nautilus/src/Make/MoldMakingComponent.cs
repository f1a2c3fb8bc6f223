/*
 * Grasshopper component that turns a list of geometry into one combined mesh and builds a
 * MoldMaking object from it with the plane, slice height, tolerance and slice count. It then
 * outputs the drape mesh and the slice curves that object produces. Items that cannot be converted
 * to a mesh are dropped, and the solve stops only when none convert. A licence level below 1 adds
 * an error message but does not stop the solve, and the drape passes through the licence singleton
 * before output.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Nautilus;
using Rhino.FileIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using ELDEREX;
using System.Linq;
using Grasshopper.Documentation;
using Rhino.Display;

namespace Nautilus.Make
{
    /// <summary>
    /// Create Drape of the object. Calculate the drape and make de slices all at once.
    /// </summary>
    public class MoldMakingComponent : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the MoldMakingComponent class.
        /// </summary>
        public MoldMakingComponent() : base("Drape Making", "DrapeMaking",
              "Make a drape with a draft angle and a filet on objects",
              "Nautilus", "Make")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Objects", "Objects", "Solid Objects that will be placed in the mold (Brep, Mesh)", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Plane", "Plane", "Plane that delimit the modl", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddNumberParameter("Slope Degree", "Slope", "Slope angle in Degree ]0 85]", GH_ParamAccess.item, 5);
            pManager.AddNumberParameter("Slice Height", "SliceHeight", "Slices heights, ", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("Filet Radius", "FiletRadius", "Transition radius between the plane and the shape >0", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("Smooth Radius", "SmoothRadius", "Smooth Radius >0 ", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("Tolerance", "Tol", "Tolerance used for transforming curve to polyline", GH_ParamAccess.item, 0.1);
            pManager.AddIntegerParameter("Number of slices", "Number", "Maximum number of slices", GH_ParamAccess.item, 50);

        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Drape", "Drape", "Drape as a Mesh", GH_ParamAccess.item);
            pManager.AddCurveParameter("Slices", "Slices", "SLices as curves", GH_ParamAccess.list);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //Singleton
            int licenceLevel = ELDEREX.SingletonLicence.Instance.GetLicenceLevel();
            // This check only reports. The computation still runs, and the drape is still handed
            // to ApplyLicenceToMesh below.
            if (licenceLevel < 1)
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Licence < 1 => Component will output partial results");

            //Input
            List<IGH_GeometricGoo> geometries = new List<IGH_GeometricGoo>();
            List<Mesh> meshes = new List<Mesh>();
            if (!DA.GetDataList(0, geometries)) return;
            // geomIndex maps each input position to its position in meshes, or to -1 when
            // conversion failed. geomIndexnew lists the input positions that did convert. Example:
            // for inputs A, B, C where only B fails, geomIndex is [0, -1, 1] and geomIndexnew is
            // [0, 2].
            int[] geomIndex = new int[geometries.Count];
            List<int> geomIndexnew = new List<int>();
            int impair = 0;
            for (int i = 0; i < geometries.Count; i++)
            {
                geomIndex[i] = -1;
                Mesh me = null;
                // GH_Conversion.Both allows primary and secondary conversions, so geometry that is
                // not already a mesh can still be accepted.
                if (GH_Convert.ToMesh(geometries[i], ref me, GH_Conversion.Both))
                {
                    geomIndex[i] = impair;
                    geomIndexnew.Add(i);
                    meshes.Add(me);
                    impair++;
                }
            }
            // The list is never null here, so only the empty case, where every item failed to
            // convert, triggers the error and the early return.
            if (meshes == null || meshes.Count == 0)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No conversion of objects to Mesh");
                return;
            }

            // All converted meshes are appended into a single mesh, so MoldMaking treats them as
            // one object.
            Mesh addMesh = new Mesh();
            addMesh.Append(meshes);
            Plane plane = Plane.WorldXY; DA.GetData(1, ref plane);
            double deg = 5; DA.GetData(2, ref deg);
            double sliceHeight = 1; DA.GetData(3, ref sliceHeight);
            double radiusFilet = 0; DA.GetData(4, ref radiusFilet);
            double radiusSmooth = 0; DA.GetData(5, ref radiusSmooth);
            double tolerance = 0.01; DA.GetData(6, ref tolerance);
            int nbSlices = 50; DA.GetData(7, ref nbSlices);
            // Slice height, tolerance and maximum slice count go to the constructor. Slope, fillet
            // radius and smooth radius go to the drape call that follows, which also receives the
            // tolerance.
            var moldMaking = new MoldMaking(addMesh, plane, sliceHeight, tolerance, nbSlices);
            // Only the first item of the returned tuple, the drape mesh, is used.
            Mesh drape = moldMaking.GetDelaunayMeshWithOriginalMesh(deg, tolerance, radiusFilet, radiusSmooth, null).Item1;

            DA.SetData(0, ELDEREX.SingletonLicence.Instance.ApplyLicenceToMesh(drape, 1));
            // SliceCurves is read from the same instance after the drape call has run on it.
            DA.SetDataList(1, moldMaking.SliceCurves);

        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.ObjectDrape;
        public override Guid ComponentGuid => new Guid("49F2A6B6-FE62-4E3A-9A63-DF97C943E955");
    }
}
