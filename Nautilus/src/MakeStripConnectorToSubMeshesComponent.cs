/*
 * Collects a main mesh, a list of sub-meshes, a tree of rivet planes and the sheet, strip and
 * rivet dimensions, then hands them all to MakeStripConnectorToSubMeshes in a single constructor
 * call. Before that call, the input tree of wrapped planes is rebuilt as a DataTree of plain
 * planes with the same branch paths. No other method is called on the builder. Its five result
 * members are read straight after construction and copied to the five outputs: two planar region
 * lists, and three trees holding 3D geometry and rivet points.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using ELDEREX;
using ELDEREX.Make;
using Grasshopper.Kernel;
using GHTypes = Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Grasshopper;

namespace Nautilus
{
    /// <summary>
    /// Grasshopper component for generating strip connectors between a main mesh and sub-meshes.
    /// </summary>
    public class MakeStripConnectorToSubMeshesComponent : GH_Component
    {
        #region Constructor

        public MakeStripConnectorToSubMeshesComponent()
          : base("Make Strip Connector", "StripConnector",
              "Generates planar and 3D strip connectors between a main mesh and sub-meshes.",
              "Nautilus", "Make")
        { }

        #endregion

        #region Component Properties
        public override Guid ComponentGuid => new Guid("561CB4DF-4106-478D-AA06-D8382CD71641");
        protected override System.Drawing.Bitmap Icon => null;
        #endregion

        #region UI Properties
        public override GH_Exposure Exposure => GH_Exposure.primary;

        #endregion

        #region Input Parameters

        /// <summary>
        /// Registers all input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Main mesh and geometry parameters
            pManager.AddMeshParameter("Main Mesh", "MM", "Main mesh to construct connector around", GH_ParamAccess.item);
            // List access means the whole set of sub-meshes is handled in one solve rather than
            // one solve per sub-mesh.
            pManager.AddMeshParameter("Sub Meshes", "SM", "List of sub-meshes", GH_ParamAccess.list);
            // Tree access keeps the caller's branch structure, and those paths are carried
            // unchanged into the DataTree given to the builder.
            pManager.AddPlaneParameter("Rivets Planes", "RP", "Tree of planes for rivets", GH_ParamAccess.tree);

            // Physical dimension parameters
            pManager.AddNumberParameter("Sheet Thickness (mm)", "ST", "Sheet metal thickness in mm", GH_ParamAccess.item, 1);
            // The dimensional inputs are labelled in millimetres, but the component performs no
            // unit conversion of its own before passing them on.
            pManager.AddNumberParameter("Curvature Radius (mm)", "CR", "Curvature radius in mm", GH_ParamAccess.item, 5.0);
            pManager.AddNumberParameter("Strip Width (mm)", "SW", "Width of connection strips in mm", GH_ParamAccess.item, 10);
            pManager.AddNumberParameter("Strip Spacing (mm)", "SS", "Minimum spacing between strips in mm", GH_ParamAccess.item, 20);

            // Rivet parameters
            pManager.AddNumberParameter("Rivet Min Height (mm)", "HMin", "Minimum height for rivet placement", GH_ParamAccess.item, 2.0);
            // Together with the minimum above, this sets the height range handed to the builder as
            // MinW and MaxW.
            pManager.AddNumberParameter("Rivet Max Height (mm)", "HMax", "Maximum height for rivet placement", GH_ParamAccess.item, 15.0);
            pManager.AddNumberParameter("Rivet Hole Radius (mm)", "RR", "Radius of rivet holes in mm", GH_ParamAccess.item, 1.5);

            // Advanced parameters
            pManager.AddNumberParameter("Bulge", "B", "Bulge factor for blend curves", GH_ParamAccess.item, 0.5);
            pManager.AddNumberParameter("Interior Offset (mm)", "IO", "Interior offset for plate cutout", GH_ParamAccess.item, 5.0);
            pManager.AddNumberParameter("Radius For Populate (mm)", "RPP", "Radius used for point distribution", GH_ParamAccess.item, 10.0);

            // Optional parameters
            pManager[12].Optional = true;
            // Index 12 (Radius For Populate) and index 13 (Tolerance) are the only optional
            // inputs, so the component still solves when they are disconnected, using 10 and 0.01.
            pManager.AddNumberParameter("Tolerance", "Tol", "Geometric tolerance", GH_ParamAccess.item, 0.01);
            pManager[13].Optional = true;
        }

        #endregion

        #region Output Parameters

        /// <summary>
        /// Registers all output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Connector With Strips Planar", "CWS_2D", "Planar region curves for connector with strips", GH_ParamAccess.list);
            pManager.AddGenericParameter("Connector Without Strips Planar", "CWOS_2D", "Planar region curves for connector without strips", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Connector With Strips 3D", "CWS_3D", "3D Breps/Surfaces for connector with strips", GH_ParamAccess.tree);
            pManager.AddGeometryParameter("Connector Without Strips 3D", "CWOS_3D", "3D Breps for connector without strips", GH_ParamAccess.tree);
            pManager.AddPointParameter("Rivet Positions", "RPos", "Rivet positions organized by submesh index",  GH_ParamAccess.tree);
        }

        #endregion

        #region Solve Instance

        /// <summary>
        /// The main solver method that processes component inputs and generates outputs.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh main = null;
            List<Mesh> sub = new List<Mesh>();
            GH_Structure<GHTypes.GH_Plane> rivetsPlanes = new GH_Structure<GHTypes.GH_Plane>();

            // For required inputs these local values are only placeholders, since a failed read
            // returns before they are used.
            double sheetThickness = 0, curveRad = 0, stripWidth = 0, spacing = 0, MinW = 0, MaxW = 0, rivetR = 0, bulge = 0, interOffset = 0, radiPopulate = 10;
            double tol = 0.01; // Default tolerance if not provided

            // Retrieve input data
            if (!DA.GetData(0, ref main)) return;
            // Inputs 0 to 11 are required: a failed read on any of them returns at once, leaving
            // every output empty for this iteration.
            if (!DA.GetDataList(1, sub)) return;
            if (!DA.GetDataTree(2, out rivetsPlanes)) return;

            if (!DA.GetData(3, ref sheetThickness)) return;
            if (!DA.GetData(4, ref curveRad)) return;
            if (!DA.GetData(5, ref stripWidth)) return;
            if (!DA.GetData(6, ref spacing)) return;
            if (!DA.GetData(7, ref MinW)) return;
            if (!DA.GetData(8, ref MaxW)) return;
            if (!DA.GetData(9, ref rivetR)) return;
            if (!DA.GetData(10, ref bulge)) return;
            if (!DA.GetData(11, ref interOffset)) return;
            // The results of these two reads are ignored, so if no value arrives the locals keep
            // 10 and 0.01.
            DA.GetData(12, ref radiPopulate);
            DA.GetData(13, ref tol);

            // Convert GH_Structure to Grasshopper.DataTree<Plane>
            Grasshopper.DataTree<Plane> rivetsPlanesDataTree = new Grasshopper.DataTree<Plane>();
            // Walks every branch path so the rebuilt tree uses the input's paths; for example,
            // planes under {0;2} stay under {0;2}.
            foreach (var path in rivetsPlanes.Paths)
            {
                foreach (GHTypes.GH_Plane planeWrapper in rivetsPlanes.get_Branch(path))
                {
                    // Null entries are dropped, so a branch can end up shorter than its source, or
                    // be absent if all of its items were null.
                    if (planeWrapper != null)
                        rivetsPlanesDataTree.Add(planeWrapper.Value, path);
                }
            }

            // Generate strip connectors
            MakeStripConnectorToSubMeshes makeStripConnectors = new MakeStripConnectorToSubMeshes(
           main, sub, rivetsPlanesDataTree, sheetThickness, curveRad, stripWidth, spacing, MinW, MaxW, rivetR, bulge, interOffset, radiPopulate, tol);


            // Set output data
            DA.SetDataList(0, makeStripConnectors.regions_completeConnector_planar);
            DA.SetDataList(1, makeStripConnectors.regions_completeConnectorNoStrips_planar);
            // The two planar outputs are flat lists, while the 3D and rivet outputs are written as
            // trees, keeping whatever branch structure the builder produced.
            DA.SetDataTree(2, makeStripConnectors.dt_brep_completeConnector);
            DA.SetDataTree(3, makeStripConnectors.dt_brep_completeConnectorNoStrips);
            DA.SetDataTree(4, makeStripConnectors.dt_rivetPositionOnSubMeshes);
        }

        #endregion
    }
}
