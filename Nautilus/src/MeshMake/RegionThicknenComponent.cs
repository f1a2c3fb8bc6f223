using Grasshopper.Kernel;
using ELDEREX;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Nautilus.MeshMake
{
    /// <summary>
    /// Grasshopper component that groups closed planar curves into outer borders and holes, turns
    /// them into polylines and thickens each region into a mesh.
    /// </summary>
    public class RegionThicknenComponent : GH_Component
    {
        public RegionThicknenComponent()
          : base("Region To Thickned Mesh", "Extrude Polyline", "Group curves by border and holes then transform them to polyline and then thicken/extrude them", "Nautilus", "Mesh") { }

        /// <summary>            
        /// Sets the exposure of the component in the toolbar.            
        /// </summary>            
        public override GH_Exposure Exposure => GH_Exposure.primary;


        /// <summary>            
        /// Registers all the input parameters for this component.            
        /// </summary>            
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "C", "Planar closed curves", GH_ParamAccess.list);
            pManager.AddNumberParameter("Thickness", "Th", "Thickness", GH_ParamAccess.item, 1.0);

            pManager.AddNumberParameter("Tolerance", "T", "Position Tolerance", GH_ParamAccess.item, 5e-2);
            // Angle tolerance in the parameter's units; it is converted to radians below when the
            // parameter is set to degrees.
            pManager.AddAngleParameter("AngleTolerance", "A", "Angle Tolerance", GH_ParamAccess.item, 0.01);
        }

        /// <summary>            
        /// Registers all the output parameters for this component.            
        /// </summary>            
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Meshes", "M", "Thickened Meshes of the region", GH_ParamAccess.list);
        }

        /// <summary>            
        /// This is the method that actually does the work.            
        /// </summary>            
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and             
        /// to store data in output parameters.</param>            
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var curves = new List<Curve>();
            if (!DA.GetDataList(0, curves)) { return; }
            double thickness = 1;
            DA.GetData(1, ref thickness);
            double posTolerance = 5e-2;
            DA.GetData(2, ref posTolerance);
            double angTolerance = 1e-2;
            DA.GetData(3, ref angTolerance);
            // The default of 0.01 is treated as radians, and a value typed in degrees is
            // converted, for example 1 degree becomes about 0.01745 radians.
            if ((Params.Input[3] as Grasshopper.Kernel.Parameters.Param_Number).UseDegrees)
                angTolerance = Rhino.RhinoMath.ToRadians(angTolerance);


            // Only Item1 of the sorted result, the grouped contours, is used for thickening; the
            // other items are not used.
            var contours = PrintTools.SortCurvesToPolyline3D(curves, posTolerance, angTolerance);
            DA.SetDataList(0, MeshTools.RegionsToThickenMesh(contours.Item1, thickness));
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
        public override Guid ComponentGuid => new Guid("1C2DEC64-1C15-42C1-A870-9B23BC2FE54B");
    }
}
