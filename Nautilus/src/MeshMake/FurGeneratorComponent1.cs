/*
 * Builds fur or grass strands from a list of base points and returns them as one mesh plus one
 * spine curve per strand. Each generic input is converted by GrasshopperTools into a delegate:
 * vector fields for direction and force, scalar fields over points for base width and length, and
 * a one-variable function for width along a strand. Where an input is not supplied, a default
 * delegate takes its place. The delegates and plain numbers are then handed to
 * ELDEREX.FurGenerator, which does the geometry in a single GenerateFur call.
 */
using Grasshopper.Kernel;
using ELDEREX;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using Grasshopper.Kernel.Types;

namespace Nautilus.MeshMake
{
    public class FurGeneratorComponent1 : GH_Component
    {
        public FurGeneratorComponent1()
          : base("Fur Generator", "FurGen", "Fur generator but that can be grass ...", "Nautilus", "xTest")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // The registration order sets the indices that the pManager[n].Optional lines and
            // every DA.GetData call in SolveInstance rely on. Inserting or reordering a parameter
            // means updating all of them together.
            pManager.AddPointParameter("Points", "", "List of points", GH_ParamAccess.list);
            pManager.AddGenericParameter("Direction VF", "DirVF", "Direction Vector Field", GH_ParamAccess.item);
            pManager[1].Optional = true;
            pManager.AddGenericParameter("Base Width", "W", "Base width as Scalar Field as \n1: Delegate Func<Point3d, double> scalarField\n2: Function as text with x, y and z variable\n3) A number\n4: A mesh with UV coordinates, just U will be used as a weight", GH_ParamAccess.item);
            pManager[2].Optional = true;
            pManager.AddGenericParameter("Width variation", "Wf", "Width variation along length, Agnostic function y = f(x), Func<double, double>,  but could be a GraphMapper(don't forget to put a number as input of Graph Mapper), a curve in XY plane, a number, by default 1", GH_ParamAccess.item);
            pManager[3].Optional = true;
            pManager.AddGenericParameter("Length", "Lf", "Length Scalar Field as \n1: Delegate Func<Point3d, double> scalarField\n2: Function as text with x, y and z variable\n3) A number\n4: A mesh with UV coordinates, just U will be used as a weight", GH_ParamAccess.item);
            pManager[4].Optional = true;
            pManager.AddNumberParameter("Length Variation", "LVar", "Length variation", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("N Segments", "N", "Number of segments", GH_ParamAccess.item, 10);
            pManager.AddGenericParameter("Force Field", "F Fl", "Force Vector field for wind/gravity", GH_ParamAccess.item);
            pManager[7].Optional = true;
            pManager.AddNumberParameter("F Mult", "F m", "Force field multiplier", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Twist", "T",  "Number of twists", GH_ParamAccess.item, 0);

        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "Mesh", "Fur As Mesh ", GH_ParamAccess.item);
            pManager.AddCurveParameter("Spines", "Sp", "Polylines representing the spince", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Inputs
            List<Point3d> points = new List<Point3d>();
            DA.GetDataList(0, points);

            //Direction field
            IGH_Goo goo = null;
            DA.GetData(1, ref goo);

            // An empty direction input still goes through the converter, with the zero vector
            // passed as the fallback value.
            Func<Point3d, Vector3d> DVf = GrasshopperTools.GetAgnosticVectorField(goo, new Vector3d(0,0,0));

            //Width Field 
            IGH_Goo goo2 = null;
            DA.GetData(2, ref goo2);

            // The default width is 1 at every point and is replaced only when something is wired
            // into input 2.
            Func<Point3d, double> WidthF = (Point3d t) =>
            {
                return 1;
            };

            if (goo2 != null)
            {
                WidthF = GrasshopperTools.GetAgnosticScalarField(goo2, 1);
            }


            // Width variation
            IGH_Goo goo3 = null;
            DA.GetData(3, ref goo3);

            Func<double, double> WidthVar = null;

            if (goo3 != null)
            {
                // The parameter object is passed as well as the value, because this input may be a
                // graph mapper, a curve or a number rather than a plain delegate.
                WidthVar = GrasshopperTools.GetAgnosticFunctionFromParam(Params.Input[3], goo3, 100);

            }

            // This covers both a missing input and a conversion that returned null. The fallback
            // 1.001 - t tapers linearly: t = 0 gives 1.001, t = 0.5 gives 0.501, and t = 1 gives
            // 0.001, so it stays just above zero at the tip.
            if (WidthVar == null)
            {
                WidthVar = (double t) => { return 1.001-t; };
            }
            
            //Length field 
            IGH_Goo goo4 = null;
            DA.GetData(4, ref goo4);

            // The length field follows the width field's pattern: it is constant 1 unless input 4
            // is supplied.
            Func<Point3d, double> LengthF = (Point3d t) =>
            {
                return 1;
            };

            if (goo4 != null)
            {
                LengthF = GrasshopperTools.GetAgnosticScalarField(goo4, 1);
            }

            //Length variation

            double LengthVariation = 0;
            DA.GetData(5, ref LengthVariation);

            //Segments
            int Segments = 10;
            DA.GetData(6, ref Segments);

            //Force
            IGH_Goo goo5 = null;
            DA.GetData(7, ref goo5);

            // Like the direction field, the force field falls back to the zero vector as its
            // default.
            Func<Point3d, Vector3d> FForce = GrasshopperTools.GetAgnosticVectorField(goo5, new Vector3d(0, 0, 0));

            double ForceFactor = 1;

            // The force multiplier becomes GravityBendingFactor and the twist count becomes
            // CurlFactor on the generator, so the input names and property names differ.
            DA.GetData(8, ref ForceFactor);


            //Twist
            double twist = 0;
            DA.GetData(9, ref twist);

            // Create fur
            var furGenerator = new ELDEREX.FurGenerator(WidthVar, FForce, LengthF, WidthF, DVf)
            {
                BasePoints = points,
                Segments = Segments,
                GravityBendingFactor = ForceFactor,
                CurlFactor = twist,
                LengthVariation = LengthVariation
            };
            // GenerateFur returns a tuple. The mesh goes out as a single item and the spines as a
            // list, matching the access types registered for the outputs.
            var (mesh, spines) = furGenerator.GenerateFur();

            // Output the result
            DA.SetData(0, mesh);
            DA.SetDataList(1, spines);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.NewComponent;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("8C321941-341F-4F1D-A0D4-5B055A77C092");
    }
}
