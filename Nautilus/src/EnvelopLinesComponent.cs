/*
 * Wraps a line network, given as points plus topology, in meshes as a Grasshopper component.
 * SolveInstance reads the points and two integer trees: line-to-point topology and point-to-point
 * topology. It fills in missing per-point normals and widths, clamps the section count, striction
 * and fan count, and passes everything to MeshTools.EnvelopLines. The mesh tree that call returns
 * is the single output. SolveInstance reads each input by the index given by its registration
 * order in RegisterInputParams, so the two must change together.
 */
using System;
using System.Collections.Generic;
using ELDEREX;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;

namespace Nautilus
{
    public class EnvelopLinesComponent : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the EnvelopLinesComponent class.
        /// </summary>
        public EnvelopLinesComponent()
          : base("Envelop Lines", "EnvelopLines",
              "Envelop lines network with meshes",
              "Nautilus", "Tree")
        {
        }
        /// <summary>
        /// At licence level below 1 the component is hidden from the toolbar, but instances already
        /// on a canvas still solve and only show a warning.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get
            {
                if (SingletonLicence.Instance.GetLicenceLevel() < 1)
                    return GH_Exposure.hidden;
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
            // Input indices 0 to 10 come from this call order. pManager[3], [7] and [8] below mark
            // Normals, LatCoord and HeCoord optional, so each optional flag must be placed right
            // after the input it refers to.
            pManager.AddPointParameter("Points", "P", "Points", GH_ParamAccess.list);
            pManager.AddIntegerParameter("LinePoints", "LP", "Line/Curve Points Topology", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("PointPoints", "PP", "Point Points topology", GH_ParamAccess.tree);
            pManager.AddVectorParameter("Normals", "N", "Normal at Points", GH_ParamAccess.list);
            pManager[3].Optional = true;
            pManager.AddNumberParameter("Widths", "W", "Widths at Points", GH_ParamAccess.list);
            pManager.AddIntegerParameter("SectionsNumber", "SN", "Number of sections (>= 2)", GH_ParamAccess.item, 2);
            pManager.AddNumberParameter("Strictions", "St", "Striction", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("LatCoord", "LC", "Lateral coordinate", GH_ParamAccess.list);
            pManager[7].Optional = true;
            pManager.AddNumberParameter("HeCoord", "HC", "Height coordinate", GH_ParamAccess.list);
            pManager[8].Optional = true;
            pManager.AddIntegerParameter("nFans", "nF", "Number of fans at the end (>= 2)", GH_ParamAccess.item, 2);
            pManager.AddBooleanParameter("zBool", "Z", "If true the mesh is not flat", GH_ParamAccess.item, true);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // A single tree output, written in one call at the end of SolveInstance.
            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.tree);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The solve carries on after this warning rather than returning.
            if(SingletonLicence.Instance.GetLicenceLevel() < 1)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Licence < 1 => Component will output partial results");
            List<Point3d> pts = new List<Point3d>();
            if (!DA.GetDataList(0, pts))
                return;
            if (!DA.GetDataTree(1, out Grasshopper.Kernel.Data.GH_Structure<GH_Integer> lp))
                return;
            // The integer tree is converted to DataTree<int> because that is the form
            // MeshTools.EnvelopLines takes.
            DataTree<int> LinePoints = GrasshopperTools.GH_Structure_Int_to_DataTree(lp, false);
            if (!DA.GetDataTree(2, out Grasshopper.Kernel.Data.GH_Structure<GH_Integer> pp))
                return;
            DataTree<int> PointPoints;
            PointPoints = PointPoints = GrasshopperTools.GH_Structure_Int_to_DataTree(pp, false);

            List<Vector3d> nor = new List<Vector3d>();
            DA.GetDataList(3, nor);
            // With no normals given, one normal comes from a plane fitted through all the points.
            // If the fit fails the world Z axis is used instead, and the padding below copies that
            // single normal to every point.
            if (nor.Count < 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "No normal provided, normal calculated with mean plane through points");
                if (Plane.FitPlaneToPoints(pts, out Plane PlMea) == Rhino.Geometry.PlaneFitResult.Failure)
                    nor.Add(Vector3d.ZAxis);
                else
                    nor.Add(PlMea.Normal);
            }
            // Pads the normals by repeating the last entry until there is one per point. For
            // example, 2 normals and 5 points give nn = 1, and i runs 2..4, so entries 2, 3 and 4
            // are copies of nor[1]. Lists already as long as the points are left unchanged.
            if (nor.Count < pts.Count)
            {
                int nn = nor.Count - 1;
                for (int i = nor.Count; i <= pts.Count - 1; i++)
                    nor.Add(nor[nn]);
            }

            List<double> wid = new List<double>();
            DA.GetDataList(4, wid);
            // Widths have no fallback: without at least one width the component reports an error
            // and outputs nothing.
            if (wid.Count < 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "You must provide at minimum one width");
                return;
            }
            // Same padding as for normals: the last width is repeated until every point has one.
            if (wid.Count < pts.Count)
            {
                int nn = wid.Count - 1;
                for (int i = wid.Count; i <= pts.Count - 1; i++)
                    wid.Add(wid[nn]);
            }

            int nbDiv = 2;
            DA.GetData(5, ref nbDiv);
            // Values below 2, including zero or negative ones, are replaced by 2 and a remark is
            // added.
            if (nbDiv < 2)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "No or not enough NumberOfSections, default = 2");
                nbDiv = 2;
            }

            double st = 0.0;
            DA.GetData(6, ref st);
            // Striction is clamped to [-3, 3]; for example 5.0 becomes 3.0 and -4.2 becomes -3.0.
            if (st <= -3.0)
                st = -3.0;
            if (st >= 3.0)
                st = 3.0;

            List<double> latC = new List<double>();
            DA.GetDataList(7, latC);
            List<double> heigC = new List<double>();
            DA.GetDataList(8, heigC);

            // This check only raises a remark. The coordinate lists go to EnvelopLines unchanged,
            // even when short or of unequal length.
            if ((latC.Count < 2) || (heigC.Count < 2) || (latC.Count != heigC.Count))
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "No points for sections provided, by default an arc is created with 6 points");

            int nFans = 4;
            DA.GetData(9, ref nFans);
            // Fan counts below 2 become 2. The local value 4 survives only if GetData fails, since
            // the input registers a default of 2.
            if (nFans < 2)
                nFans = 2;

            bool zBool = true;
            DA.GetData(10, ref zBool);

            DA.SetDataTree(0, MeshTools.EnvelopLines(pts, LinePoints, PointPoints, nor, wid, nbDiv, st, latC, heigC, nFans, zBool));
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.EnvelopLinesComponent;


        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Saved definitions find this component by this GUID, so it must stay the same.
            get { return new Guid("4D380B05-3321-41D1-9AEE-3E2DDD063076"); }
        }
    }
}
