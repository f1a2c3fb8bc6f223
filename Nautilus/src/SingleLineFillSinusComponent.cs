/*
 * Fills planar closed regions with a single-line sinus pattern. It reads the inputs, turns the
 * relative factors into absolute lengths from the print width, and hands everything to
 * ELDEREX.PrintTools.ContinuousFill in one call. That call returns six trees: border polylines,
 * planes, closed and open patterns, bridges and the single-line result. They are set on the
 * outputs in that order. A licence level below 1 hides the component and adds an error message,
 * but the fill still runs.
 */
using Grasshopper.Kernel;
using Grasshopper;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using Grasshopper.Kernel.Data;

namespace Nautilus
{
  public class SingleLineFillSinusComponent : GH_Component
  {
    public SingleLineFillSinusComponent()
      : base("Single Line Fill with Sinus", "SingleLineSinus",
          "Fill closed curves with single line sinus",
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
      pManager.AddCurveParameter("Curves", "C", "List of planar, non intersecting curves, if curve is open it will be used for the direction of the pattern", GH_ParamAccess.list);
      pManager.AddNumberParameter("Print Width", "W", "Print Width or Offset Distance or Distance between Patterns", GH_ParamAccess.item, 1.0);
      pManager.AddNumberParameter("Relative Bridge Width", "B", "Bridge Width Factor relative to Print Width", GH_ParamAccess.item, 0.5);
      pManager.AddNumberParameter("Pattern Length Factor", "dX", "Pattern length factor relative to Print Width", GH_ParamAccess.item, 2);
      pManager.AddNumberParameter("Pattern Height Factor", "dY", "Pattern height factor relative to Print Width", GH_ParamAccess.item, 1);
      pManager.AddBooleanParameter("Use Border Curves", "Bo", "If true use the border curves", GH_ParamAccess.item, true);      
      pManager.AddNumberParameter("Smooth Factor", "Sf", "Factor to smooth the Pattern [0, 1[", GH_ParamAccess.item, 0);
      pManager.AddNumberParameter("Relative Search Distance", "S", "Search factor relative to Print Width", GH_ParamAccess.item, 1.1);
      pManager.AddNumberParameter("Tolerance", "T", "Tolerance used to convert the curves to polyline", GH_ParamAccess.item, 0.1);
      pManager.AddBooleanParameter("Parallel Calculation", "P", "If true use parallel computation", GH_ParamAccess.item, true);

    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.AddCurveParameter("Polylines", "P", "Polylines sorted used as borders, first polyline is the outside, others are the holes", GH_ParamAccess.tree);
      pManager.AddPlaneParameter("Planes", "Pl", "Planes", GH_ParamAccess.tree);
      pManager.AddCurveParameter("Patterns Closed", "Pa", "Closed curves patterns", GH_ParamAccess.tree);
      pManager.AddCurveParameter("Patterns Opened", "Po", "Opened curves patterns", GH_ParamAccess.tree);
      pManager.AddCurveParameter("Bridges", "B", "Bridges", GH_ParamAccess.tree);
      pManager.AddCurveParameter("Single Line Fill", "S", "Single line fill, if OK just one polyline", GH_ParamAccess.tree);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      // This is only a message; execution continues to the fill call.
      if (ELDEREX.SingletonLicence.Instance.GetLicenceLevel() < 1) { this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Licence < 1 => Component will output partial results"); }

      List<Curve> crvs = new List<Curve>();
      // Without any curve the method returns before any output is set.
      if (!DA.GetDataList<Curve>(0, crvs)) { return; }

      double printWidth = 1;
      DA.GetData<double>(1, ref printWidth);
      double _bridgeWidth = 1;
      DA.GetData<double>(2, ref _bridgeWidth);
      // With W = 1.5 and B = 0.5 the absolute bridge width is 0.75. The local initial values here
      // and below stay only when GetData yields nothing; otherwise the registered defaults apply.
      double bridgeWidth = _bridgeWidth * printWidth;
      //pattern parameters
      double _patternLength = 2;
      DA.GetData<double>(3, ref _patternLength);
      // Pattern length and height scale with the print width: with W = 1.5, the defaults dX = 2
      // and dY = 1 give 3 and 1.5.
      double patternLength = _patternLength * printWidth;
      double _patternHeight = 0.5;
      DA.GetData<double>(4, ref _patternHeight);
      double patternHeight = _patternHeight * printWidth;
      // The Bo input lands in includeBorder[0], which is what ContinuousFill receives as its
      // border flag. useBorderCurves is not read from Bo; it is derived from the smoothing value
      // below.
      bool[] includeBorder = new bool[] { true, true };
      DA.GetData<bool>(5, ref includeBorder[0]);
      bool useBorderCurves = false;
      double smoothFactor = 0;
      DA.GetData<double>(6, ref smoothFactor);
      // Smoothing above 0.05 switches useBorderCurves on, and the value is then halved. An input
      // of 0.4 gives true and 0.2, while exactly 0.05 leaves it false and passes 0.025.
      if (smoothFactor > 0.05) { useBorderCurves = true; }
      smoothFactor /= 2;
      double searchFactor = 1.1;
      DA.GetData<double>(7, ref searchFactor);
      // The default factor 1.1 with W = 1.5 gives an absolute search distance of 1.65.
      double searchDistance = searchFactor * printWidth;

      double tolerance = 0.1;
      DA.GetData<double>(8, ref tolerance);
      // Tolerance is clamped to [W/100, W/10] with Blank-level messages. With W = 1.5 the default
      // 0.1 is kept, since it lies between 0.015 and 0.15.
      if (tolerance > printWidth / 10) { tolerance = printWidth / 10; this.AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "Tolerance too big => set to :" + tolerance.ToString()); }
      if (tolerance < printWidth / 100) { tolerance = printWidth / 100; this.AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "Tolerance too small => set to :" + tolerance.ToString()); }

      bool parallel = true;
      DA.GetData<bool>(9, ref parallel);

      DataTree<Polyline> BorderPolylinesTree;
      DataTree<Plane> BorderPlanesTree;
      DataTree<Polyline> patternsClosedTree;
      DataTree<Polyline> patternsOpenedTree;
      DataTree<Polyline> bridgesTree;
      DataTree<Polyline> singleLineFillTree;

      // π/180, about 0.01745, goes to ContinuousFill as timeOut.
      double timeOut = Math.PI / 180;

      // The literal 2 is the only argument that differs from the zigzag component's call, which
      // passes 1. The second argument is null and the last two are 0.
      ELDEREX.PrintTools.ContinuousFill(crvs, null, tolerance, timeOut,
        printWidth, bridgeWidth, searchDistance,
        smoothFactor, useBorderCurves,
        patternLength, patternHeight, 2, includeBorder[0], parallel, 0, 0,
        out BorderPolylinesTree,
        out BorderPlanesTree,
        out patternsClosedTree,
        out patternsOpenedTree,
        out bridgesTree,
        out singleLineFillTree);

      // Outputs are set in the order ContinuousFill returns its trees, which matches the
      // registered output order.
      DA.SetDataTree(0, BorderPolylinesTree);
      DA.SetDataTree(1, BorderPlanesTree);
      DA.SetDataTree(2, patternsClosedTree);
      DA.SetDataTree(3, patternsOpenedTree);
      DA.SetDataTree(4, bridgesTree);
      DA.SetDataTree(5, singleLineFillTree);
    }

    protected override System.Drawing.Bitmap Icon => Properties.Resources.SingleLineFillSinusComponent;

    public override Guid ComponentGuid => new Guid("89E3E8B5-DB8F-4732-99DA-6690276FA27E");
  }
}
