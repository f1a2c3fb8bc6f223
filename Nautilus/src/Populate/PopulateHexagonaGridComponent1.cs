using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Nautilus.Properties;
using Grasshopper.Kernel.Types;
namespace Nautilus.Populate
{
    /// <summary>
    /// Grasshopper component that lays a hexagonal grid of points and circles on a planar section
    /// of a mesh.
    /// </summary>
    public class PopulateHexagonaGridComponent1 : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the PopulateHexagonaGridComponent1 class.
        /// </summary>
        public PopulateHexagonaGridComponent1()
          : base("Populate Hexagonal Grid", "HexGrid",
              "Description",
            "Nautilus", "Populate")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.primary;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "G", "Geometry that can be converted to a mesh", GH_ParamAccess.item);
            pManager.AddVectorParameter("Vector", "V", "Z vector of plane", GH_ParamAccess.item, Vector3d.ZAxis);
            pManager.AddNumberParameter("RelativePosition", "R", "Relative height of plane [0, 1]", GH_ParamAccess.item, 0.5);
            pManager.AddNumberParameter("HexagonSize", "S", "Size of hexagon", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Jitter", "J", "Jitter coefficient [0, 1]", GH_ParamAccess.item, 0.0);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "P", "Points of hexagonal grid", GH_ParamAccess.list);
            pManager.AddCircleParameter("Circles", "C", "Circles of hexagonal grid", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_GeometricGoo inputGeom = null;
            DA.GetData(0, ref inputGeom);
            Mesh mesh = null;
            // Unlike the other components this throws instead of adding a runtime message, which
            // also covers a missing geometry input.
            if (!GH_Convert.ToMesh(inputGeom, out mesh, GH_Conversion.Both))
                throw new Exception("Input geometry could not be converted to a mesh.");
            Vector3d vector = Vector3d.ZAxis; //the z direction of the plane
            DA.GetData(1, ref vector);
            double relativePosition = 0.5; //the position of the plane along the Z axis, 0 corresponds to the bottom and 1 corresponds to the top
            DA.GetData(2, ref relativePosition);
            // The box is aligned to a plane built from the vector, so its third direction follows
            // that vector and relative position measures height along it.
            Plane BasePlane = new Plane(Point3d.Origin, vector);
            BoundingBox bbox = mesh.GetBoundingBox(BasePlane);
            Box bigBox = new Box(BasePlane, bbox);
            // Relative position 0 puts the section plane at the box bottom along the vector, 1 at
            // the top, 0.5 at mid-height.
            Plane planeToSortPoints = new Plane(bigBox.PointAt(0.5, 0.5, relativePosition), vector);




            double r = 1;
            DA.GetData(3, ref r);
            double jitter = 0;
            DA.GetData(4, ref jitter);
            // Spacing is the diameter, so circles of radius r touch their neighbours; the fixed
            // seed 42 makes jitter repeat identically between solutions.
            List<Point3d> pts = ELDEREX.GridTools.GenerateHexagonalGridOnMesh(mesh, planeToSortPoints, r * 2, jitter, 42, false);
            List<Circle> circles = new List<Circle>();
            foreach (var pt in pts)
            {
                // Circles lie in the section plane, centred on each grid point.
                circles.Add(new Circle(planeToSortPoints, pt, r));
            }

            DA.SetDataList(0, pts);
            DA.SetDataList(1, circles);
        }


        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Resources.populateHexagonalGrid;
        public override Guid ComponentGuid => new Guid("73CFF766-695C-4C38-9DCD-EC32DE3F1FC3");

    }
}
