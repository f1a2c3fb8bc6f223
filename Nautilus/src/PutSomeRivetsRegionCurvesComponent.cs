/*
 * Grasshopper component that adds circular rivet holes to a RegionCurves and returns the updated
 * region plus the new circles. SolveInstance unwraps the input and reads count, radius, offset and
 * coefficient. It builds a fresh RegionCurves from the input's outer curve, holes and plane, and
 * copies over the forbidden zones that are not holes. It then calls PutSomeRivets on that fresh
 * object, so the input object is not the one that receives the rivets.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using ELDEREX;

namespace Nautilus
{
    public class PutSomeRivetsRegionCurvesComponent : GH_Component
    {
        public PutSomeRivetsRegionCurvesComponent()
          : base("Put Some Rivets on RegionCurves", "RivetsRegion",
            "Generates circle holes on a RegionCurves using PutSomeRivets and updates the region.",
            "Nautilus", "Regions")
        { }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("RegionCurves", "RC", "Input RegionCurves instance", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Count", "N", "Number of rivet holes to place", GH_ParamAccess.item, 10);
            pManager.AddNumberParameter("Radius", "R", "Rivet radius in mm", GH_ParamAccess.item, 3.0);
            pManager.AddNumberParameter("Offset", "O", "Offset distance in mm, used to be sure to have rivets at a dstance from the borders", GH_ParamAccess.item, 6.0);
            pManager.AddNumberParameter("Coeff Radius", "C", "Coefficient multiplier for spacing/margin relative to radius", GH_ParamAccess.item, 5.0);

            // Every input after the region is optional; when one is empty, the local value set in
            // SolveInstance is kept.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("RegionCurves", "RC", "Updated RegionCurves instance containing the newly generated rivet holes", GH_ParamAccess.item);
            pManager.AddCurveParameter("Rivet Curves", "C", "List of newly generated circle curves representing rivets", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            object raw = null;
            if (!DA.GetData(0, ref raw) || raw == null) return;

            RegionCurves region = null;

            // Accepts the object directly or inside a GH_ObjectWrapper, which is how generic
            // parameters usually deliver it.
            if (raw is RegionCurves rc)
                region = rc;
            else if (raw is Grasshopper.Kernel.Types.GH_ObjectWrapper wrapper)
                region = wrapper.Value as RegionCurves;

            if (region == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input is not a valid RegionCurves object.");
                return;
            }

            int count = 10;
            double radius = 3.0;
            double coeffRadius = 5.0;
            double offset = radius * 2.0;

            DA.GetData(1, ref count);
            DA.GetData(2, ref radius);
            DA.GetData(3, ref offset);
            DA.GetData(4, ref coeffRadius);

            // A count or radius of zero or less passes the input region through unchanged with an
            // empty rivet list, rather than raising an error.
            if (count <= 0 || radius <= 0.0)
            {
                DA.SetData(0, region);
                DA.SetDataList(1, new List<Curve>());
                return;
            }

            var updatedRegion = new RegionCurves(region.OuterCurve, region.Holes, region.Plane, 0.01);
            // Forbidden zones are copied only when there are more of them than holes, and each
            // zone found in Holes is skipped so it is not added twice. For example, 3 holes and 5
            // zones that include those 3 holes gives 2 added zones; with equal counts, none are
            // copied.
            if (region.ForbiddenZones != null && region.ForbiddenZones.Count > region.Holes.Count)
            {
                foreach (var fz in region.ForbiddenZones)
                {
                    if (!region.Holes.Contains(fz))
                    {
                        updatedRegion.AddForbiddenZone(fz);
                    }
                }
            }

            // A null result from PutSomeRivets becomes an empty list, so the curve output is
            // always set.
            var newHoles = updatedRegion.PutSomeRivets(count, radius, offset, coeffRadius)
                          ?? new List<Curve>();

            DA.SetData(0, updatedRegion);
            DA.SetDataList(1, newHoles);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Nautilus.Properties.Resources.NewComponent;
            }
        }

        public override Guid ComponentGuid => new Guid("B4183A51-2D8F-4D2A-949B-C57E88D6F2C2");
    }
}
