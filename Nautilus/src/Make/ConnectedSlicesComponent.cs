using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;


using Grasshopper;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Plugin;
using ELDEREX;
using System.Drawing;


using ELDEREX.Make;
using ELDEREX.MakeSlice;

namespace Nautilus.Make
{
    /// <summary>
    /// Component for creating connected slices, currently at an unfinished stage.
    /// Generates layered slices with connectors (clics) for assembling objects, useful for 123D Make or wood module assemblies.
    /// </summary>
    public class ConnectedSlicesComponent : GH_Component
    {


        /// <summary>
        /// Initializes a new instance of ConnectedSlicesComponent.
        /// </summary>
        public ConnectedSlicesComponent()
          : base("Slices Connected", "ConnectedSlices",
                "Slices that are connected with connectors",
                "Nautilus", "Make")
        {

        }
        /// <summary>
        /// GH_Component that slices a mesh every sheet distance along the first plane's normal and
        /// places connectors between regions on neighbouring slices.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.quinary;
            }
        }

        /// <summary>
        /// Registers the input parameters for the component.
        /// <list type="bullet">
        /// <item>Geometry (Parameter 0): 3D geometry source, accepts Brep or Mesh</item>
        /// <item>First Plane (Parameter 1): Starting plane for slice generation</item>
        /// <item>Connector (Parameter 2): Clic connector used for assembly</item>
        /// <item>Populate (Parameter 3): Population model for structuring</item>
        /// <item>Connector Orient (Parameter 4): Orientation parameters for connector placement</item>
        /// </list>
        /// </summary>
        /// <param name="pManager">Component parameter manager</param>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "Geom", "Solid as Brep or Mesh", GH_ParamAccess.item); // 0
            pManager.AddPlaneParameter("First Plane", "Pln", "First plane used", GH_ParamAccess.item, Plane.WorldXY);//1
            pManager.AddGenericParameter("Connector", "C", "Connector that will be used to connect the slices", GH_ParamAccess.item);//2
            pManager.AddGenericParameter("Populate", "Pop", "Population model", GH_ParamAccess.item);//3
            pManager.AddGenericParameter("Connector Orient", " ConnectorOrient", "Connector Orient Objects", GH_ParamAccess.item);//4

        }

        /// <summary>
        /// Registers the output parameters for the component.
        /// <list type="bullet">
        /// <item>Slices (Output 0): Generated slice curves organized in DataTree structure</item>
        /// <item>Connectors Curve (Output 1): 2D curve representations of positioned connectors</item>
        /// <item>Connectors Brep (Output 2): 3D geometry representations of positioned connectors</item>
        /// </list>
        /// </summary>
        /// <param name="pManager">Component parameter manager</param>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Slices", "Ss", "Slices as Curves that are unioned ", GH_ParamAccess.tree);//0
            pManager.AddCurveParameter("Connectors Curve", "C  Crv", "Connectotrs ", GH_ParamAccess.tree);//1
            pManager.AddBrepParameter("Connectors Brep", "C Brep", "Connectotrs ", GH_ParamAccess.tree);//2

        }

        /// <summary>
        /// Main solver method that processes input geometry, slices, and positions connectors.
        /// <list type="bullet">
        /// <item>Converts input geometry to a mesh</item>
        /// <item>Generates slices at regular intervals in the specified plane direction</item>
        /// <item>Creates region data from slice curves</item>
        /// <item>Calculates connector positions between adjacent slices</item>
        /// <item>Adds the connectors and their forbidden zones to the adjacent slices</item>
        /// </list>
        /// </summary>
        /// <param name="DA">The DataAccess object containing input data and output storage</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // set input
            IGH_GeometricGoo geom = null;
            DA.GetData(0, ref geom);

            Rhino.Geometry.Mesh geomMesh = null;
            if (!GH_Convert.ToMesh(geom, ref geomMesh, GH_Conversion.Both))
                throw new Exception("Input geometry could not be converted to a mesh.");


            Plane pln1 = Plane.WorldXY;
            DA.GetData(1, ref pln1);



            IGH_Goo _connector = null;
            DA.GetData(2, ref _connector);
            // Each goo must cast to its ELDEREX type, otherwise the solve ends with no outputs and
            // no message.
            if (!_connector.CastTo(out SliceConnector connector))
                return;

            IGH_Goo _pop= null;
            DA.GetData(3, ref _pop);
            if (!_pop.CastTo(out ConnectorPopulate pop))
                return;

            IGH_Goo _orient = null;
            DA.GetData(4, ref _orient);
            if (!_orient.CastTo(out ConnectorOrient connectorOrient))
                return;

            ///Start computing

            var bb = geomMesh.GetBoundingBox(pln1);
            double tol = bb.Diagonal.Length / 1e6;

            tol = 1e-3;

            Box box;
            bb = geomMesh.GetBoundingBox(pln1, out box);

            var corners = box.GetCorners();
            var pt1 = corners[4];


            // The sheet thickness is used only for the slice-count check below; the slice spacing
            // comes from the sheet distance.
            double thickness = connector.GetSheetThickness();
            double distance = connector.GetSheetDistance();
            double distanceTotal = (pt1 - pln1.Origin) * pln1.ZAxis;

            // With more than 1000 slices the solve stops with no outputs.
            if (distanceTotal / thickness > 1000)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "The number of slices is too high (> 1000), thickness is augmented then augmented by a large amount but you could still enter your own value if less that height/1000");
               
                return;
            }
            int r = 0;
            DataTree<RegionCurves> treeIn = new DataTree<RegionCurves>();


            // Slices start on the first plane (h = 0) and go up to, but not including, the top of the
            // box. With the top 250 above the plane and distance 100, slices are at 0, 100 and 200.
            for (double h = 0; h < distanceTotal; h += distance)
            {
                // The slices stack from pln1.Origin along its normal up to the top of the bounding
                // box aligned to pln1.
                var pln = new Plane(pln1.Origin + h * pln1.ZAxis, pln1.ZAxis);
                var curves = MakeSlits.GetSlices(geomMesh, pln, tol);

                // Branch r holds every region cut at slice r; a slice with no section gives an
                // empty branch, which keeps the indices lined up.
                treeIn.AddRange(curves, new GH_Path(r));

                r = r + 1;
            }

            DataTree<Curve> slices = new DataTree<Curve>();
            DataTree<Brep> object3D = new DataTree<Brep>();


            // Stops one branch early because each slice is paired with the next one.
            for (int i = 0; i < treeIn.BranchCount - 1; i++)
            {
                // A connector is needed only where both neighbouring slices have material.
                if (treeIn.Branch(i).Count > 0 && treeIn.Branch(i + 1).Count > 0)
                {
                    for (int j = 0; j < treeIn.Branch(i).Count; j++)
                    {
                        var region1 = treeIn.Branch(i)[j];

                        // Every region on slice i is tested against every region on slice i+1;
                        // GetHolesPosition decides which pairs get connectors.
                        for (int r2 = 0; r2 < treeIn.Branch(i + 1).Count; r2++)
                        {
                            var region2 = treeIn.Branch(i + 1)[r2];



                            var lst1 = pop.GetHolesPosition(connector, connectorOrient, region1, region2);
                            var plnL1 = lst1.Item1;
                            var plnL2 = lst1.Item2;
                            // plnL1 and plnL2 are read with the same index, so they are expected
                            // to be the same length, one pair per connector.
                            for (int k = 0; k < plnL1.Count; k++)
                            {

                                // Connector curves and solids are stored under the lower slice's
                                // index i and placed only with the plane on the lower slice.
                                slices.AddRange(connector.GetCurve3D(plnL1[k]), new GH_Path(i));
                                object3D.AddRange(connector.GetObject3D(plnL1[k]), new GH_Path(i));

                                // Each connector blocks a zone on both regions so later cuts avoid
                                // it. These regions are the same objects held in treeIn, so the
                                // change shows in the output below.
                                region1.AddForbiddenZones(connector.GetNoCut3D(plnL1[k]));
                                region2.AddForbiddenZones(connector.GetNoCut3D(plnL2[k]));
                            }

                        }


                    }



                }
            }



            var curves3 = new DataTree<Curve>();

            // Output 0 has one branch per region rather than per slice; ind runs across all
            // slices.
            int ind = 0;
            for (int i = 0; i < treeIn.BranchCount; i++)
            {
                foreach (var r1 in treeIn.Branch(i))
                {
                    curves3.AddRange(r1.GetCurves(), new GH_Path(ind));
                    // Forbidden zones are added to the region's branch after its curves.
                    curves3.AddRange(r1.ForbiddenZones, new GH_Path(ind));

                    ind += 1;
                }

            }

            DA.SetDataTree(0, curves3);
            DA.SetDataTree(1, slices);
            DA.SetDataTree(2, object3D);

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
            get { return new Guid("C50F9594-525E-4F62-979F-CD43222FD337"); }
        }
    }

}
