/*
 * Cuts a Brep or Mesh into a stack of layers of fixed thickness along a chosen direction, then
 * plans dowels between the layers. The geometry is meshed and boxed in a plane normal to the
 * direction, and layer mid-planes are spaced by the thickness from the bottom of the box to its
 * top. On each plane, contour curves are grouped into regions and added as one layer of a
 * SliceAssembly. A jittered grid of points over the box then feeds RegionGraphDowelSolver, which
 * returns dowel lines. The component outputs the region curves per layer, the planes and the
 * lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;


using Grasshopper.Kernel.Parameters;
using Grasshopper.Plugin;
using ELDEREX;
using System.Drawing;
using static ELDEREX.MakeSlits;
using Grasshopper;

namespace Nautilus.Make
{
    /// <summary>
    /// Slices component to create layered slices, specially adapted for 123D or foam making
    /// </summary>
    public class SlicerComponent1: GH_Component
    {
      

        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public SlicerComponent1()
          : base("Stacked Slices", "StackSlicer",
                "This tools helps making stacked slices for making shape by adding some materials (clay) or carving it, a bit similar to 123D Make",
                "Nautilus", "Make")
        {

        }
        /// <summary>
        /// The absolute value is tested, so levels 1 and -1 both show the component in the primary
        /// group, while 0 or any value strictly between them hides it.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get
            {
                if (Math.Abs(SingletonLicence.Instance.GetLicenceLevel()) < 1)
                {
                    return GH_Exposure.hidden;
                }
                else
                {
                    return GH_Exposure.primary;
                }
            }
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "Geom", "Solid as Brep or Mesh", GH_ParamAccess.item); // 0
            pManager.AddVectorParameter("Direction", "Dir", "Direction of the slices", GH_ParamAccess.item, Vector3d.ZAxis);//1
            pManager.AddNumberParameter("Thickness", "Th", "Thickness of the slices", GH_ParamAccess.item, 1.0);//2
            pManager.AddNumberParameter("Offset", "Offset", "Optional offset", GH_ParamAccess.item, 0.0);//3
            pManager.AddBooleanParameter("Intern", "I", "If true internal so you need to add some material to finish the shape else external so you will have to carve the shape", GH_ParamAccess.item, true);//4
            pManager.AddIntegerParameter("N Cuts", "NC", "Number of cuts to make in the contour, to make it more flexible", GH_ParamAccess.item, 3);//5
            pManager.AddNumberParameter("Tolerance", "Tol", "Tolerance used for Clipper tool", GH_ParamAccess.item, 0.01);//6
            pManager.AddNumberParameter("Shift", "Shift", "Use a slight shift that could be useful to not capture parts with zero or very low area", GH_ParamAccess.item, 0.01);//7
            pManager.AddNumberParameter("Dowel Radius", "dR", "Dowel Radius", GH_ParamAccess.item, 4.0);//8
            pManager.AddNumberParameter("Dowel Length", "dL", "Dowel Length", GH_ParamAccess.item, 20);//9
            pManager.AddNumberParameter("Dowel Space", "dS", "Dowel Spacing", GH_ParamAccess.item, 10);//10
            pManager.AddIntegerParameter("Dowel Max Number", "dM", "Max number of Dowels", GH_ParamAccess.item, 3);//11
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Slices", "C", "Slices as Curves that are unioned ", GH_ParamAccess.tree);//0
            pManager.AddCurveParameter("Text", "T", "Text as Curves ", GH_ParamAccess.tree);//1
            pManager.AddPlaneParameter("Plane", "MidPln", "Mid Plane of the contour", GH_ParamAccess.item);//2
            pManager.HideParameter(2);

            pManager.AddLineParameter("Line", "Lines", "dowel Lines", GH_ParamAccess.list);//3

        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // set input
            IGH_GeometricGoo geom = null;
            DA.GetData(0, ref geom);

            Rhino.Geometry.Mesh geomMesh = null;
            if (!GH_Convert.ToMesh(geom, ref geomMesh, GH_Conversion.Both))
                throw new Exception("Input geometry could not be converted to a mesh.");

            Vector3d normal = Vector3d.ZAxis;
            DA.GetData(1, ref normal);

            // Unitize fails only for a zero vector. It also normalizes the direction, so h below
            // is a true distance along it.
            if (!normal.Unitize())
                throw new Exception("Direction vector cannot be zero.");

            double thickness = 1.0;
            DA.GetData(2, ref thickness);
            double offset = 0;
            DA.GetData(3, ref offset);

            bool intern = true;
            DA.GetData(4, ref intern);

            int nCut = 3;
            DA.GetData(5, ref nCut);
            // Input 6 is read into ShiftTolerance and input 7 into ShiftValue. Both go to
            // contouring, and ShiftTolerance also goes to region grouping and to the assembly.
            double ShiftTolerance = 0.01;
            DA.GetData(6, ref ShiftTolerance);
            double ShiftValue = 0.01;
            DA.GetData(7, ref ShiftValue);


            double radiusdowel = 4;
            DA.GetData(8, ref radiusdowel);
            double lengthdowel = 20;
            DA.GetData(9, ref lengthdowel);
            double spacingdowel = 10;
            DA.GetData(10, ref spacingdowel);
            int maxdowels = 3;
            DA.GetData(11, ref maxdowels);

            Box box;
            var bb = geomMesh.GetBoundingBox(new Plane(Point3d.Origin, normal), out box);
            // The tolerance floor scales with the model. With a box diagonal of 1000, any value
            // under 0.001 is raised to 0.1, which is diagonal / 10000.
            if ((ShiftTolerance < bb.Diagonal.Length / 1e6))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, $"Tolerance is too small, it has been set to {bb.Diagonal.Length / 10000}");
                ShiftTolerance = bb.Diagonal.Length / 10000;
            }

            // The box is built on a plane whose Z axis is the unit direction, so corner 4 lies
            // straight above corner 0 and their distance is the extent of the geometry along the
            // direction.
            var corners = box.GetCorners();
            var pt2 = corners[0];
            var pt1 = corners[4];

           
           
            double height = pt2.DistanceTo(pt1);
            // More than 1000 layers resets the thickness to height / 20. Height 500 with thickness
            // 0.4 gives 1250 layers, so thickness becomes 25 and the loop makes planes at 12.5,
            // 37.5 … 487.5, twenty in all.
            if(height/thickness>1000)
            {
                thickness = height / 20;
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "The number of slices is too high (> 1000), thickness is augmented.");
            }

            int r = 0;
            DataTree<Plane> planes = new DataTree<Plane>();
           
            // The assembly gets the thickness after any reset above. Layers are added in loop
            // order, and both the planes tree (path r) and the curve output (path i over Layers)
            // rely on that same index.
            SliceAssembly sliceAssembly = new SliceAssembly(thickness, ShiftTolerance);
            // Starting at half the thickness puts each plane in the middle of its layer. Height 10
            // with thickness 1 gives planes at 0.5 through 9.5, ten layers in all.
            for (double h = thickness / 2; h <= height; h += thickness)
            {
                var pln = new Plane(pt2 + normal * h, normal);
                // Only Item2 of the returned pair is used; offset, intern, nCut and the two shift
                // values shape those curves.
                var curves = MakeSlits.GetContourWithThickness(geomMesh, pln, thickness, offset, intern, nCut, ShiftValue, ShiftTolerance).Item2;
                var regions = RegionCurves.GetRegionsFromCurves(curves, pln, ShiftTolerance);

                sliceAssembly.AddLayer(pln, regions);

                planes.Add(pln, new GH_Path(r));
                r = r + 1;
            }


            DA.SetDataTree(2, planes);

            // The grid covers the whole box with the dowel spacing, oriented by the direction. The
            // constant 42 is fixed, so the arguments change only with the box, spacing and
            // direction.
            var points = GridTools.GenerateJitteredGrid2D(box, spacingdowel, normal, 42);
         

            // The last argument is twice the spacing, for example 20 for the default spacing of
            // 10.
            var lines =RegionGraphDowelSolver.Solve(sliceAssembly, points, radiusdowel, lengthdowel, maxdowels, spacingdowel * 2);
            


            // Output 0 gets one branch per layer, holding the curves of every region on that
            // layer.
            var tree = new DataTree<Curve>();

            for (int i = 0; i < sliceAssembly.Layers.Count; i++)
            {
                var path = new GH_Path(i);
                foreach (var obj in sliceAssembly.Layers[i].Regions)
                {
                    tree.AddRange(obj.GetCurves(), path);
                }
            }

            DA.SetDataTree(0, tree );
            // The Text output is always given an empty tree.
            DA.SetDataTree(1, new DataTree<Curve>());

            DA.SetDataList(3, lines);
        }


        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {

                return Nautilus.Properties.Resources.NewComponent;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("1366D10F-059E-4E4A-88DF-C8CF8A6B3936"); }
        }
    }

}
