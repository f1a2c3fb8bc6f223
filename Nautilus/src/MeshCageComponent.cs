/*
 * Builds a cage mesh from a curve as a Grasshopper component. The input curve is first turned into
 * a polyline. MeshCage.GetCage then combines it with an optional surface and a ratio-or-offset
 * number to produce the single output mesh. A curve that cannot be converted yields no output.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;
using ELDEREX;

namespace Nautilus
{
    public class MeshCageComponent : GH_Component
    {

        // ----------------------------------------------------------------
        public MeshCageComponent() : base("Mesh Cage", "MeshCage", "Create a cage that could be used to morph object", "Nautilus", "Mesh")
        {

        }

        // ----------------------------------------------------------------
        public override GH_Exposure Exposure => GH_Exposure.primary;

        // ----------------------------------------------------------------
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Polyline", "P", "Polyline that will be extrudes on a surface", GH_ParamAccess.item);
            pManager.AddSurfaceParameter("Surface", "S", "Surface", GH_ParamAccess.item);
            // The surface is optional; when it is unconnected the local stays null and is passed
            // to GetCage as null.
            pManager[1].Optional = true;
            pManager.AddNumberParameter("Ratio_Offset", "R", "Ratio or offset distance", GH_ParamAccess.item, 0.5);
            pManager.AddBooleanParameter("Ratio_Offset", "B", "If true it is a Ratio, if false an offset distance", GH_ParamAccess.item, true);
        }

        // ----------------------------------------------------------------
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Cage as a mesh", GH_ParamAccess.item);
        }

        // ----------------------------------------------------------------
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Curve rawCurve = null;
            if(!DA.GetData(0, ref rawCurve)) { return;}

            Polyline polyline = null;
            // The conversion uses a fixed tolerance of 0.01; if it reports failure the solve ends
            // without setting the output.
            if(!CurveTools.ConvertCurveToPolyline(rawCurve, 0.01, out polyline)) { return;}

            Surface surface = null;
            DA.GetData(1, ref surface);

            double ratio_offset = 0.5;
            // The start value 0.5 matches the registered default, so the number is the same
            // whether or not the input is connected.
            DA.GetData(2, ref ratio_offset);

            bool ratioOrOffset = true;
            DA.GetData(3, ref ratioOrOffset);

            int scalingType = 0;
            // GetCage receives the polyline, the possibly null surface, the number from input 2
            // and a scaling type of 0.
            Mesh result = MeshCage.GetCage(polyline, surface, ratio_offset, scalingType);

            DA.SetData(0, result);
        }

        // ----------------------------------------------------------------
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.MeshCageComponent;
            }
        }

        // ----------------------------------------------------------------
        public override Guid ComponentGuid => new Guid("0584936D-2673-46DB-B4C3-D820CB17D717");

    }
}
