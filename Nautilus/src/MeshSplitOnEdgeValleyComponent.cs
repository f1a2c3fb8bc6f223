/*
 * Grasshopper component that takes a mesh and one boolean per topology edge and hands them, with
 * shrink ratios, a depth and a sharpness flag, to DualMeshTools to open valleys along the flagged
 * edges. SolveInstance first reads the mesh and the flag list and stops if their counts differ. It
 * then fills the numeric and boolean inputs, creating sliders or a toggle on the canvas for any
 * input left unconnected. A single call follows, and its two results become the mesh output and
 * the per-face material output.
 */
using System;
using System.Collections.Generic;

using System.Drawing;

using Grasshopper.Kernel;

using Rhino.Geometry;
// <Custom using>
using ELDEREX;
// </Custom using>
namespace Nautilus
{
  public class MeshSplitOnEdgeValleyComponent : GH_Component
  {
    /// <summary>
    /// Set on each solve from OnPingDocument and passed by reference to InputTools, so the helper
    /// controls are placed in the document that holds this component.
    /// </summary>
    private GH_Document GrasshopperDocument;
    private IGH_Component Component;

    public MeshSplitOnEdgeValleyComponent()
      : base("Mesh Valley on Edges", "MeshValley", "Open a valley between selected edges", "Nautilus", "Mesh")
    {
    }

    /// <summary>
    /// Hides the component from the toolbar when the licence level is below 1; otherwise it goes in
    /// the seventh exposure group.
    /// </summary>
    public override GH_Exposure Exposure
    {
      get
      {
        if (ELDEREX.SingletonLicence.Instance.GetLicenceLevel() < 1) return GH_Exposure.hidden;
        return GH_Exposure.septenary;
      }
    }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);
      pManager.AddBooleanParameter("UseEdge", "Be", "For each edge if true, the edge middle will be a Valley", GH_ParamAccess.list);
      
      pManager.AddNumberParameter("Ratio", "R", "Ratio to shrink the faces[0.02 0.98]", GH_ParamAccess.item, 0.95);
      pManager.AddNumberParameter("Border Ratio", "BR", "Border ratio [0.02 0.98]", GH_ParamAccess.item, 0.9);
      pManager.AddNumberParameter("Depth", "D", "Depth of Valley", GH_ParamAccess.item, -0.5);
      pManager.AddBooleanParameter("Sharp", "S", "Sharp Valley", GH_ParamAccess.item, true);

    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);
      pManager.AddIntegerParameter("Materials", "IF", "Index of materials per face", GH_ParamAccess.list);

    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      if (ELDEREX.SingletonLicence.Instance.GetLicenceLevel() < 1)
      {
        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Licence < 1 => Component will output partial results");
      }
      Mesh? mesh = null; if (!DA.GetData(0, ref mesh)) return;
      List<bool> useEdge = new List<bool>(); if (!DA.GetDataList(1, useEdge)) return;

      // One flag is needed per topology edge; on a mismatch the method returns before any output
      // is set, so both outputs stay empty.
      if (mesh.TopologyEdges.Count != useEdge.Count) return;



      Component = this;
      GrasshopperDocument = this.OnPingDocument();

      // A 0..1 slider seeded with 0.95 is added only when input 2 has no source. GetData then
      // reads the slider or wire, and the local 0.95 stays if reading fails.
      double ratio = 0.95; var _TmpParamIndex = 2; if (Component.Params.Input[_TmpParamIndex].SourceCount == 0) InputTools.SliderZeroToOne(ref Component, ref GrasshopperDocument, _TmpParamIndex, 11f, ratio); DA.GetData(_TmpParamIndex, ref ratio);
      double borderRatio = 0.9; _TmpParamIndex = 3; if (Component.Params.Input[_TmpParamIndex].SourceCount == 0) InputTools.SliderZeroToOne(ref Component, ref GrasshopperDocument, _TmpParamIndex, 11f, borderRatio); DA.GetData(_TmpParamIndex, ref borderRatio);
      // Depth gets no helper slider, so its value comes from the wire or the registered default.
      double depth = -1; DA.GetData(4, ref depth);
      bool sharp = true; _TmpParamIndex = 5; if (Component.Params.Input[_TmpParamIndex].SourceCount == 0) InputTools.ToggleButton(ref Component, ref GrasshopperDocument, _TmpParamIndex, 11f, sharp); DA.GetData(_TmpParamIndex, ref sharp);

      // Passed as the material index argument; Item2 of the result is emitted as the per-face
      // material list.
      const int material = 1;
      bool sharpValley = true;

      var ret = DualMeshTools.DualMeshSplitOnEdgesValleySharpEdges(mesh, useEdge, ratio, depth, borderRatio, material, sharp, sharpValley);
      DA.SetData(0, ret.Item1);
      DA.SetDataList(1, ret.Item2);
    }

    protected override System.Drawing.Bitmap Icon => Nautilus.Properties.Resources.MeshSplitOnEdgeVAlleyLicComponent;

    public override Guid ComponentGuid => new Guid("46D56B0E-1B87-4AD8-A221-807221E60823");
  }
}
