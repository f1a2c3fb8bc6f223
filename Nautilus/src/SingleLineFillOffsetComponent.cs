/*
 * Turns a list of planar closed curves into one continuous fill path per region.
 * SortClosedPlanarCurves3DToPolylines first sorts the curves into groups of polylines, with one
 * plane per group. Each group then gets an OffsetsOnTree built from the print width, tolerance and
 * smoothing, followed by MakeBridges and then JoinPolylines, in that order. Groups are processed
 * in parallel or one after another depending on the last input. The sorted polylines, planes and
 * joined results go out as three trees. When the licence level is below 1 the component is hidden
 * and posts an error, but it still runs.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Nautilus
{
  public class SingleLineFillOffsetComponent : GH_Component
  {
    public SingleLineFillOffsetComponent()
      : base("Single Line Fill with Offsets", "SingleLineOffset",
          "Fill closed curves with offseted curves (sort of Fermat Spiral)",
          "Nautilus", "Print")
    {

    }

    /// <summary>
    /// The getter calls GetLicenceLevel each time it is read, and a level below 1 hides the
    /// component.
    /// </summary>
    public override GH_Exposure Exposure
    {
      get
      {
        if (ELDEREX.SingletonLicence.Instance.GetLicenceLevel() < 1) { return GH_Exposure.hidden; }
        return GH_Exposure.secondary;
      }
    }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      pManager.AddCurveParameter("Curves", "C", "List of planar, non intersecting curves", GH_ParamAccess.list);
      pManager.AddNumberParameter("Print Width", "W", "Print Width or Offset Distance or Distance between Patterns", GH_ParamAccess.item, 1);
      pManager.AddNumberParameter("Relative Bridge Width", "B", "Bridge Width Factor relative to Print Width", GH_ParamAccess.item, 0.5);
      pManager.AddNumberParameter("Smooth Factor", "Sf", "Factor to smooth the Pattern [0, 1[", GH_ParamAccess.item, 0);
      pManager.AddNumberParameter("Relative Search Distance", "S", "Search factor relative to Print Width", GH_ParamAccess.item, 1.1);
      pManager.AddNumberParameter("Tolerance", "T", "Tolerance used to convert the curves to polyline, tolerance is [Print Width/10, Print Width/100]", GH_ParamAccess.item, 0.1);
      pManager.AddBooleanParameter("Parallel Calculation", "P", "If true use parallel computation", GH_ParamAccess.item, true);
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.AddCurveParameter("Polylines", "P", "Polylines sorted used as borders, first polyline is the outside, others are the holes", GH_ParamAccess.tree);
      pManager.AddPlaneParameter("Planes", "Pl", "Planes", GH_ParamAccess.tree);
      pManager.AddCurveParameter("Single Line Fill", "S", "Single line fill, if OK just one polyline", GH_ParamAccess.tree);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      // This is only a message; the method carries on and still sets the outputs.
      if (ELDEREX.SingletonLicence.Instance.GetLicenceLevel() < 1) { this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Licence < 1 => Component will output partial results"); }

      List<Curve> crvs = new List<Curve>();
      // Without any curve the method returns before any output is set.
      if (!DA.GetDataList<Curve>(0, crvs)) { return; }

      double printWidth = 1.0;
      DA.GetData<double>(1, ref printWidth);
      double _bridgeWidth = 1.0;
      DA.GetData<double>(2, ref _bridgeWidth);
      // The bridge factor is relative: with W = 2 and B = 0.5 the absolute bridge width is 1.0.
      // The local 1.0 stays only if GetData yields nothing; otherwise the registered default 0.5
      // applies.
      double bridgetWidth = _bridgeWidth * printWidth;
      double smoothFactor = 0;
      DA.GetData<double>(3, ref smoothFactor);
      // Smoothing is halved before use, so the documented range [0, 1[ becomes [0, 0.5[. For
      // example, an input of 0.6 passes 0.3.
      smoothFactor /= 2;
      double searchFactor = 1.1;
      DA.GetData<double>(4, ref searchFactor);
      double tolerance = 0.1;
      DA.GetData<double>(5, ref tolerance);
      // Tolerance is clamped to [W/100, W/10] with a Blank-level message. With W = 1, an input of
      // 0.5 becomes 0.1 and 0.001 becomes 0.01, while the default 0.1 is kept.
      if (tolerance > printWidth / 10) { tolerance = printWidth / 10; this.AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "Tolerance too big => set to :" + tolerance.ToString()); }
      if (tolerance < printWidth / 100) { tolerance = printWidth / 100; this.AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "Tolerance too small => set to :" + tolerance.ToString()); }
      bool parallel = true;
      DA.GetData<bool>(6, ref parallel);


      List<List<Curve>> lst_lst_sortedCurves;
      List<List<Polyline>> lst_lst_sortedPolygons;
      List<Plane> lstBoundaryCurvesPL;

      // π/180, about 0.01745, is passed as the timeOut argument.
      double timeOut = Math.PI / 180;
      ELDEREX.PrintTools.SortClosedPlanarCurves3DToPolylines(crvs, tolerance, timeOut, out lst_lst_sortedCurves, out lst_lst_sortedPolygons, out lstBoundaryCurvesPL);

      List<Polyline>[] tab_lst_continuousPolyline;
      // There is one slot per sorted group, so both loops below can store results by index.
      tab_lst_continuousPolyline = new List<Polyline>[lst_lst_sortedPolygons.Count];

      if (parallel)
      {
        // Each iteration reads only group i and writes only slot i of the preallocated array. The
        // threads therefore never write the same slot, and the result order matches the group
        // order whatever the thread scheduling.
        Parallel.For(0, lst_lst_sortedPolygons.Count, (i) =>
        {
          ELDEREX.OffsetsOnTree tOffsetsOnTree = new ELDEREX.OffsetsOnTree(lst_lst_sortedPolygons[i], printWidth, tolerance, false, smoothFactor);
          // The search distance is made absolute here: the default factor 1.1 with W = 2 gives
          // 2.2.
          tOffsetsOnTree.MakeBridges(printWidth, bridgetWidth, searchFactor * printWidth);
          tab_lst_continuousPolyline[i] = tOffsetsOnTree.JoinPolylines(tolerance);
        });
      }
      else
      {
        // The same three calls as the parallel branch, run in order when the P input is false.
        for (int i = 0; i < lst_lst_sortedPolygons.Count; i++)
        {
          ELDEREX.OffsetsOnTree tOffsetsOnTree = new ELDEREX.OffsetsOnTree(lst_lst_sortedPolygons[i], printWidth, tolerance, false, smoothFactor);
          tOffsetsOnTree.MakeBridges(printWidth, bridgetWidth, searchFactor * printWidth);
          tab_lst_continuousPolyline[i] = tOffsetsOnTree.JoinPolylines(tolerance);
        }
      }

      // Slot i of the third output was built from group i of the first, and the planes list comes
      // from the same sorting call.
      DA.SetDataTree(0, ELDEREX.Tools.ListOfListsToDataTree(lst_lst_sortedPolygons));
      DA.SetDataTree(1, ELDEREX.Tools.ListToDataTree(lstBoundaryCurvesPL));
      DA.SetDataTree(2, ELDEREX.Tools.TabOfListToDataTree(tab_lst_continuousPolyline));
    }

    protected override System.Drawing.Bitmap Icon => Properties.Resources.SingleLineFillOffsetComponent;

    public override Guid ComponentGuid => new Guid("70E63F9C-44DB-42EB-B257-41C724A97083");
  }
}
