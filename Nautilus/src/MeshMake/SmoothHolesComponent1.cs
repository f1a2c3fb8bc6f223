using Grasshopper.Kernel;
using ELDEREX;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Linq;

namespace Nautilus.MeshMake
{
    /// <summary>
    /// Grasshopper component that smooths the boundary polylines of the holes in a mesh and moves
    /// the nearby vertices to follow them.
    /// </summary>
    public class SmoothHolesComponent1 : GH_Component
    {
        public SmoothHolesComponent1()
          : base("Mesh Smooth Holes", "SmoothHoles", "Smooth the holes of a mesh using Polyline smoothing", "Nautilus", "Mesh") { }

        /// <summary>            
        /// Sets the exposure of the component in the toolbar.            
        /// </summary>            
        public override GH_Exposure Exposure => GH_Exposure.senary;


        /// <summary>            
        /// Registers all the input parameters for this component.            
        /// </summary>            
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh To Smooth, this mesh must have holes", GH_ParamAccess.item);
            // Optional, and only needed when Project is true.
            pManager.AddMeshParameter("Ref Mesh", "Mr", "Reference Mesh taht is used to project smooth mesh, most of the time must be a mesh without holes", GH_ParamAccess.item);
            this.Params.Input[1].Optional = true;

            pManager.AddNumberParameter("Strength", "S", "Smoothing Strength for polyline (0=none, 1 = maximum)", GH_ParamAccess.item, 0.5);
            pManager.AddIntegerParameter("Polyline Itt", "N", " Number of times to apply the smoothing operation on Polyline", GH_ParamAccess.item, 5);
            // Smoothing passes on the displacement vectors that spread the boundary movement into
            // the mesh, separate from the polyline passes.
            pManager.AddIntegerParameter("Vector itt", "Nv", " Number of times to apply the smoothing operation on vectors that are used to move the mesh", GH_ParamAccess.item, 50);
            pManager.AddBooleanParameter("Project", "P", "If true reproject the smoothed mesh on reference mesh (false by default so you don't need refeence mesh)", GH_ParamAccess.item, false);
            // True uses the points on the smoothed polyline; false uses the closest point on the
            // polyline.
            pManager.AddBooleanParameter("Special", "SP", "If true uses point on smoothed polyline, and if false the closest point on polyline", GH_ParamAccess.item, true);

            pManager.AddNumberParameter("Tolerance", "T", "Tolerance", GH_ParamAccess.item, 1e-2);
        }

        /// <summary>            
        /// Registers all the output parameters for this component.            
        /// </summary>            
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Smoothed Mesh", GH_ParamAccess.item);
            pManager.AddCurveParameter("Polylines", "Pl", "Smoothed Polylines", GH_ParamAccess.list);
            pManager.AddVectorParameter("Displacement", "Dv", "Displacement vector for each node", GH_ParamAccess.list);
        }

        /// <summary>            
        /// This is the method that actually does the work.            
        /// </summary>            
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and             
        /// to store data in output parameters.</param>            
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh mesh = null;
            if (!DA.GetData(0, ref mesh)) { return; }
            Mesh refMesh = null;
            DA.GetData(1, ref refMesh);
            double strength = 0.5;
            DA.GetData(2, ref strength);
            // Strength is clamped to the range 0 to 1, so 1.5 becomes 1 and -0.2 becomes 0.
            strength = Math.Min(Math.Max(0.0, strength), 1.0);
            int itt = 5;
            DA.GetData(3, ref itt);
            int ittPos = 50;
            DA.GetData(4, ref ittPos);
            // This starting value is always replaced, because the input has a registered default
            // of false.
            bool project = true;
            DA.GetData(5, ref project);
            bool special = true;
            DA.GetData(6, ref special);
            double tolerance = 0.01;
            DA.GetData(7, ref tolerance);


            // The argument order differs from the inputs, with tolerance placed before special;
            // refMesh may be null when nothing is connected to it.
            var results = MeshTools.MeshSMoothHoles(mesh, refMesh, strength, itt, ittPos, project, tolerance, special);
            Mesh meshSmoothed = results.Item1;
            var polylinesSmoothed = results.Item2;
            var displacement = results.Item3;


            DA.SetData(0, meshSmoothed);
            DA.SetDataList(1, polylinesSmoothed);
            DA.SetDataList(2, displacement);
        }

        /// <summary>            
        /// Provides an Icon for every component that will be visible in the User Interface.            
        /// Icons need to be 24x24 pixels.  You can add image files to your project resources           
        /// and access them like this:           
        /// return Resources.IconForThisComponent;           
        /// </summary>            
        protected override System.Drawing.Bitmap Icon => Nautilus.Properties.Resources.NewComponent;

        /// <summary>            
        /// Each component must have a unique Guid to identify it.             
        /// It is vital this Guid doesn't change otherwise old ghx files             
        /// that use the old ID will partially fail during loading.             
        /// </summary>            
        public override Guid ComponentGuid => new Guid("89E169A1-6B60-473E-823F-A61B3765A292");
    }
}
