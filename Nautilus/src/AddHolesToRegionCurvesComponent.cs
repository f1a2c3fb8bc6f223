/*
 * Reads a RegionCurves from a generic input, passed either directly or inside a GH_ObjectWrapper,
 * and outputs a new RegionCurves built from its outer curve, holes and plane. Forbidden zones of
 * the input that are not among its holes are copied to the new instance. Curves from the optional
 * second input are then appended as holes. AddForbiddenZone and AddHoles are called only on the
 * new instance, never on the input object.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using ELDEREX;

namespace Nautilus
{
  public class AddHolesToRegionCurvesComponent : GH_Component
  {
    public AddHolesToRegionCurvesComponent()
      : base("Add Holes to RegionCurves", "AddHoles",
          "Adds a list of curves as holes to an existing RegionCurves instance.",
          "Nautilus", "Regions")
    {
    }

    public override GH_Exposure Exposure => GH_Exposure.secondary;

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      pManager.AddGenericParameter("RegionCurves", "RC", "Input RegionCurves instance", GH_ParamAccess.item);
      pManager.AddCurveParameter("Holes", "H", "List of closed curves to add as holes", GH_ParamAccess.list);
      // Holes are optional, so with nothing wired the output is the copied region with no new
      // holes.
      pManager[1].Optional = true;
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.AddGenericParameter("RegionCurves", "RC", "Updated RegionCurves instance containing the new holes", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      object regionCurvesObject = null;
      // With nothing connected, or a null value, the method returns before any output is set.
      if (!DA.GetData(0, ref regionCurvesObject) || regionCurvesObject == null)
      {
        return;
      }

      RegionCurves existingRC = null;
      // Anything that is neither a RegionCurves nor a wrapper holding one leaves existingRC null
      // and triggers the error below.
      if (regionCurvesObject is RegionCurves rc)
      {
        existingRC = rc;
      }
      else if (regionCurvesObject is Grasshopper.Kernel.Types.GH_ObjectWrapper wrapper)
      {
        existingRC = wrapper.Value as RegionCurves;
      }

      if (existingRC == null)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input is not a valid RegionCurves object.");
        return;
      }

      RegionCurves outputRC = new RegionCurves(existingRC.OuterCurve, existingRC.Holes, existingRC.Plane, 0.01);
      
      // Copy forbidden zones that are NOT holes
      if (existingRC.ForbiddenZones != null && existingRC.ForbiddenZones.Count > existingRC.Holes.Count)
      {
        // The loop runs only when there are more forbidden zones than holes. For example, with 3
        // holes and 5 zones, every zone that Holes.Contains does not find is added. With equal
        // counts the loop is skipped.
        foreach (var fz in existingRC.ForbiddenZones)
        {
          // If it's not in holes, it's a manually added forbidden zone
          if (!existingRC.Holes.Contains(fz))
          {
            outputRC.AddForbiddenZone(fz);
          }
        }
      }

      List<Curve> newHoles = new List<Curve>();
      // GetDataList leaves newHoles empty when the input is unconnected, so the Count check skips
      // AddHoles.
      DA.GetDataList(1, newHoles);

      if (newHoles != null && newHoles.Count > 0)
      {
        outputRC.AddHoles(newHoles);
      }

      DA.SetData(0, outputRC);
    }

    public override Guid ComponentGuid => new Guid("7F83D2A4-19E5-4C8B-8A6A-914F8B0721E9");

    protected override System.Drawing.Bitmap Icon => Properties.Resources.NewComponent;
  }
}
