/*
 * Merges a list of Brep or Mesh objects into one mesh and builds a draped mold mesh over it,
 * relative to a plane, using a draft angle, fillet radius and smoothing radius. Each input item is
 * converted to a mesh. Items that fail to convert are skipped, and if none convert the solve stops
 * with a warning. The merged mesh, plane, slice height, tolerance and slice count set up a
 * MoldMaking object, whose drape call returns the two mesh outputs. Its slice curves are then read
 * back as a tree. Both the toolbar exposure and the outputs consult the licence singleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Plugin;
using ELDEREX;
using System.Drawing;

namespace Nautilus.Make
{
    public class DraftMoldMakingComponent : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public DraftMoldMakingComponent()
          : base("Drape Making", "DrapeMaking",
                "Make a drape with a draft angle and a filet on objects",
                "Nautilus", "Make")
        {

        }

        /// <summary>
        /// The component is hidden from the toolbar when the licence level is below 1, including
        /// any negative level, and shown in the tertiary group otherwise.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get
            {
                if (SingletonLicence.Instance.GetLicenceLevel() < 1)
                {
                    return GH_Exposure.hidden;
                }
                else
                {
                    return GH_Exposure.tertiary;
                }
            }
        }
        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Objects", "Objects", "Solid Objects that will be placed in the mold (Brep, Mesh)", GH_ParamAccess.list); // 0
            pManager.AddPlaneParameter("Plane", "Plane", "Plane that delimit the modl", GH_ParamAccess.item, Plane.WorldXY);//1
            pManager.AddNumberParameter("Draft Angle Degree", "DraftDeg", "Draft Angle (90-Slope angle in Degree) ]0 85]", GH_ParamAccess.item, 5);//2
            pManager.AddNumberParameter("Slice Height", "SliceHeight", "Slices heights, ", GH_ParamAccess.item, 1);//3
            pManager.AddNumberParameter("Filet Radius", "FiletRadius", "Transition radius between the plane and the shape >0", GH_ParamAccess.item, 0);//4
            pManager.AddNumberParameter("Smooth Radius", "SmoothRadius", "Smooth Radius >0 ", GH_ParamAccess.item, 0);//5
            pManager.AddNumberParameter("Tolerance", "Tol", "Tolerance used for transforming curve to polyline", GH_ParamAccess.item, .1);//6
            pManager.AddIntegerParameter("Number of slices", "Number", "Maximum number of slices", GH_ParamAccess.item, 50);//7

        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Drape1", "Drape1", "Drape as a Mesh, just using the slices curve", GH_ParamAccess.item);//0
            pManager.HideParameter(0);
            pManager.AddMeshParameter("Drape2", "Drape2", "Drape as a Mesh using slices and mesh points", GH_ParamAccess.item);//1
            pManager.AddCurveParameter("Slices", "Slices", "SLices as curves", GH_ParamAccess.tree);//2
            pManager.HideParameter(2);

        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {

            // A low licence level only adds a warning; the solve goes on, and the licence is
            // applied again to each mesh output at the end.
            if (SingletonLicence.Instance.GetLicenceLevel() < 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Licence < 1 => Component will output partial results");
            }


            List<IGH_GeometricGoo> royalitems = new List<IGH_GeometricGoo>();
            List<Mesh> royalmeshes = new List<Mesh>();
            // GetDataList returns false when the input holds no data, which ends the solve before
            // any output is set.
            if (!DA.GetDataList(0, royalitems))
                return;
            int[] indexmatching = new int[royalitems.Count];
            List<int> indexOut = new List<int>();
            int count = 0;
            // count is the next free position in royalmeshes, so indexmatching maps each input
            // index to its mesh or to -1. indexOut lists the converted inputs in order. For inputs
            // Brep, text, Mesh the two maps are [0, -1, 1] and [0, 2].
            for (int i = 0; i < royalitems.Count; i++)
            {
                indexmatching[i] = -1;
                Mesh m = null;
                if (GH_Convert.ToMesh(royalitems[i], ref m, GH_Conversion.Both))
                {
                    indexmatching[i] = count;
                    indexOut.Add(i);
                    royalmeshes.Add(m);
                    count++;
                }
            }
            if (royalmeshes == null || royalmeshes.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No conversion of objects to Mesh");
                return;
            }
            // Appending every converted mesh into one lets the mold be built once over all objects
            // rather than once per object.
            Mesh mesh = new Mesh();
            mesh.Append(royalmeshes);


            Plane pln = Rhino.Geometry.Plane.WorldXY;
            DA.GetData(1, ref pln);
            // GetData leaves each local unchanged when its input gives no value, so these initial
            // values act as fallbacks. The draft angle stays in degrees and is not clamped to the
            // stated range here.
            double slope = 5;
            DA.GetData<double>(2, ref slope);
            double thickness = 1;
            DA.GetData<double>(3, ref thickness);
            double filetRadius = 0;
            DA.GetData<double>(4, ref filetRadius);
            double smoothRadius = 0;
            DA.GetData<double>(5, ref smoothRadius);
            double tol = 0.01;
            DA.GetData(6, ref tol);
            int maxNumbers = 50;
            DA.GetData(7, ref maxNumbers);


            // The slice height input is passed as the thickness argument, and maxNumbers comes
            // from the number-of-slices input. The same tol goes both to this constructor and to
            // the drape call below.
            MoldMaking mm = new MoldMaking(mesh, pln, thickness, tol, maxNumbers);

            // Item1 goes to Drape1 and Item2 to Drape2, each after passing through
            // ApplyLicenceToMesh with level 1.
            var outmesh = mm.GetDelaunayMeshWithOriginalMesh(slope, tol, filetRadius, smoothRadius);
            DA.SetData(0, SingletonLicence.Instance.ApplyLicenceToMesh(outmesh.Item1, 1));
            DA.SetData(1, SingletonLicence.Instance.ApplyLicenceToMesh(outmesh.Item2, 1));
            // SliceCurves is read only after the drape call and is turned into a data tree by the
            // shared ELDEREX Tools helper.
            DA.SetDataTree(2, ELDEREX.Tools.TabOfListToDataTree(mm.SliceCurves));
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Nautilus.Properties.Resources.drape;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("49F2A6B6-FE62-4E3A-9A63-DF97C943E955"); }
        }
    }

}
