/*
 * Fills planar closed regions in one call to ELDEREX.PrintTools.ContinuousFill, the same routine
 * the sinus and zigzag components use, but with no pattern length or height inputs. It reads the
 * inputs, turns the relative factors into absolute lengths from the print width, and clamps the
 * tolerance. The six trees returned by the call are set on the outputs in order. A licence level
 * below 1 hides the component and posts an error, yet the fill still runs.
 */
using Grasshopper.Kernel;
using Grasshopper;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Grasshopper.Kernel.Data;

namespace Nautilus
{

  public class SingleLineFillSpiralComponent : GH_Component
  {
    public SingleLineFillSpiralComponent()
      : base("Single Line Fill with Spiral", "SingleLineSpiral",
          "Fill closed curves with spiral",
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
      // Input indices here differ from the sinus and zigzag components. With no dX or dY inputs,
      // Bo is index 3, Sf 4, S 5, T 6 and P 7.
      pManager.AddCurveParameter("Curves", "C", "List of curves, planar and non intersecting, ", GH_ParamAccess.list);
      pManager.AddNumberParameter("Print Width", "W", "Print Width or Offset Distance or Distance between Patterns", GH_ParamAccess.item, 1.0);
      pManager.AddNumberParameter("Relative Bridge Width", "B", "Bridge Width Factor relative to Print Width", GH_ParamAccess.item, 0.5);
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
      // With W = 1 and the default B = 0.5 the absolute bridge width is 0.5. The local 1 stays
      // only when GetData yields nothing.
      double bridgeWidth = _bridgeWidth * printWidth;
      bool[] includeBorder = new bool[] { true, true };
      // Bo goes into includeBorder[0], the border flag passed to ContinuousFill.
      DA.GetData<bool>(3, ref includeBorder[0]);
      bool useBorderCurves = false;
      double smoothFactor = 0;
      DA.GetData<double>(4, ref smoothFactor);
      // useBorderCurves depends only on smoothing: above 0.05 it turns true, then the factor is
      // halved. An input of 0.5 gives true and 0.25.
      if (smoothFactor > 0.05) { useBorderCurves = true; }
      smoothFactor /= 2;
      double searchFactor = 1.1;
      DA.GetData<double>(5, ref searchFactor);
      // The search factor becomes absolute: 1.1 with W = 1 gives 1.1, and with W = 3 gives 3.3.
      double searchDistance = searchFactor * printWidth;
      double tolerance = 0.1;
      DA.GetData<double>(6, ref tolerance);
      // Tolerance is clamped to [W/100, W/10] with Blank-level messages. With W = 0.5, the default
      // 0.1 exceeds 0.05 and is lowered to 0.05.
      if (tolerance > printWidth / 10) { tolerance = printWidth / 10; this.AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "Tolerance too big => set to :" + tolerance.ToString()); }
      if (tolerance < printWidth / 100) { tolerance = printWidth / 100; this.AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "Tolerance too small => set to :" + tolerance.ToString()); }
      bool parallel = true;
      DA.GetData<bool>(7, ref parallel);

      DataTree<Polyline> BorderPolylinesTree;
      DataTree<Plane> BorderPlanesTree;
      DataTree<Polyline> patternsClosedTree;
      DataTree<Polyline> patternsOpenedTree;
      DataTree<Polyline> bridgesTree;
      DataTree<Polyline> singleLineFillTree;

      // π/180, about 0.01745, goes to ContinuousFill as timeOut.
      double timeOut = Math.PI / 180;

      // Pattern length and height are passed as 0 and the selector literal as 3. The sinus and
      // zigzag components pass their computed lengths, with 2 and 1.
      ELDEREX.PrintTools.ContinuousFill(crvs, null, tolerance, timeOut,
        printWidth, bridgeWidth, searchDistance,
        smoothFactor, useBorderCurves,
        0, 0, 3, includeBorder[0], parallel, 0, 0,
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

    protected override System.Drawing.Bitmap Icon => Properties.Resources.SingleLineFillSpiralComponentl;

    public override Guid ComponentGuid => new Guid("6F8BB523-D180-4C7F-BD12-DCB4B42F9525");
  }
}
