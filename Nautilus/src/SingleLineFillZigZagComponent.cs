/*
 * Fills planar closed regions with zigzag patterns. It reads ten inputs, scales the relative
 * factors by the print width and passes them to ELDEREX.PrintTools.ContinuousFill with the
 * selector literal 1. Its inputs, derived values and call match the sinus component except for
 * that literal and the tolerance clamping, which here changes the value without posting a message.
 * The six trees that come back are set on the outputs in order. A licence level below 1 hides the
 * component and posts an error, yet the fill still runs.
 */
using Grasshopper.Kernel;
using Grasshopper;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using Grasshopper.Kernel.Data;

namespace Nautilus
{

  public class SingleLineFillZigZagComponent : GH_Component
  {
    public SingleLineFillZigZagComponent()
      : base("Single Line Fill with Zigzags", "SingleLineZigzag",
          "Fill closed curves with zigzags curves ",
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
      // With W = 2 and B = 0.5 the absolute bridge width is 1. The local initial values here and
      // below stay only when GetData yields nothing.
      double bridgeWidth = _bridgeWidth * printWidth;
      //pattern parameters
      double _patternLength = 2;
      DA.GetData<double>(3, ref _patternLength);
      // Pattern sizes scale with the print width: with W = 2, the defaults dX = 2 and dY = 1 give
      // a length of 4 and a height of 2.
      double patternLength = _patternLength * printWidth;
      double _patternHeight = 0.5;
      DA.GetData<double>(4, ref _patternHeight);
      double patternHeight = _patternHeight * printWidth;
      bool[] includeBorder = new bool[] { true, true };
      // Bo goes into includeBorder[0], the border flag handed to ContinuousFill. useBorderCurves
      // is set separately from smoothing.
      DA.GetData<bool>(5, ref includeBorder[0]);
      bool useBorderCurves = false;
      double smoothFactor = 0;
      DA.GetData<double>(6, ref smoothFactor);
      // Smoothing above 0.05 turns useBorderCurves on before halving. An input of 0.1 gives true
      // and 0.05, while 0.04 gives false and 0.02.
      if (smoothFactor > 0.05) { useBorderCurves = true; }
      smoothFactor /= 2;
      double searchFactor = 1.1;
      DA.GetData<double>(7, ref searchFactor);
      // The default factor 1.1 with W = 2 gives an absolute search distance of 2.2.
      double searchDistance = searchFactor * printWidth;

      double tolerance = 0.1;
      DA.GetData<double>(8, ref tolerance);
      // Tolerance is clamped to [W/100, W/10] with no message. With W = 2 the range is [0.02,
      // 0.2], so the default 0.1 is kept and 0.5 becomes 0.2.
      if (tolerance > printWidth / 10) { tolerance = printWidth / 10; }
      if (tolerance < printWidth / 100) { tolerance = printWidth / 100; }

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

      // The literal 1 is where this call differs from the sinus call, which passes 2. The spiral
      // call passes 3 and zero pattern sizes.
      ELDEREX.PrintTools.ContinuousFill(crvs, null, tolerance, timeOut,
        printWidth, bridgeWidth, searchDistance,
        smoothFactor, useBorderCurves,
        patternLength, patternHeight, 1, includeBorder[0], parallel, 0, 0,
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

    protected override System.Drawing.Bitmap Icon => Properties.Resources.SingleLineFillZigZagComponent;

    public override Guid ComponentGuid => new Guid("CC4E5E49-A51D-4369-BD0A-CF20325ECEA0");
  }
}
