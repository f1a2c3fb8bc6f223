/*
 * Grasshopper component that takes one RegionCurves object and splits it into five outputs: the
 * combined curve list, the outer curve, the holes, the forbidden zones and the plane.
 * SolveInstance unwraps the input, warns and stops if it is not a RegionCurves, and otherwise
 * copies the object's members into the outputs without changing the object.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;
using ELDEREX;

namespace Nautilus
{
    public class DeconstructRegionCurvesComponent : GH_Component
    {
        public DeconstructRegionCurvesComponent()
          : base("Deconstruct RegionCurves", "DeRegion",
              "Deconstructs a RegionCurves instance into its constituent components (curves, outer curve, holes, forbidden zones, and plane).",
              "Nautilus", "Regions")
        {
        }
        public override Guid ComponentGuid => new Guid("B5F6C839-D21A-4E9A-9E7B-03461285E20A");
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Nautilus.Properties.Resources.NewComponent;
            }
        }
        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // A generic parameter is used because RegionCurves is not a built-in Grasshopper type,
            // so the value can arrive either as the object itself or wrapped.
            pManager.AddGenericParameter("RegionCurves", "RC", "RegionCurves instance to deconstruct", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("All Curves", "C", "All curves forming the region (Outer curve + Holes)", GH_ParamAccess.list);
            pManager.AddCurveParameter("Exterior Curve", "E", "Outer boundary curve of the region", GH_ParamAccess.item);
            pManager.AddCurveParameter("Holes", "H", "Hole boundary curves within the region", GH_ParamAccess.list);
            pManager.AddCurveParameter("Forbidden Zones", "FZ", "Forbidden zone curves of the region", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Plane", "P", "Reference plane of the region", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            object raw = null;
            // Stops silently, with no outputs, when nothing is connected or the item is null.
            if (!DA.GetData(0, ref raw) || raw == null)
                return;

            RegionCurves region = null;

            // A RegionCurves sent through generic wires usually arrives inside a GH_ObjectWrapper,
            // so both forms are accepted; any other type leaves region null.
            if (raw is RegionCurves rc)
                region = rc;
            else if (raw is Grasshopper.Kernel.Types.GH_ObjectWrapper wrapper)
                region = wrapper.Value as RegionCurves;

            if (region == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input is not a valid RegionCurves object.");
                return;
            }

            // Output indices 0 to 4 follow the registration order in RegisterOutputParams, so
            // reordering either side would send values to the wrong outputs.
            DA.SetDataList(0, region.GetCurves());
            DA.SetData(1, region.OuterCurve);
            DA.SetDataList(2, region.Holes);
            DA.SetDataList(3, region.ForbiddenZones);
            DA.SetData(4, region.Plane);
        }
    }
}
