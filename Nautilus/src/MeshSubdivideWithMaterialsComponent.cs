/*
 * Grasshopper component that subdivides a mesh while keeping a material index per face, then
 * outputs one mesh per material and a hidden combined mesh. SolveInstance pads the material list
 * to the face count and reads the level, smoothness factor and fixed-border flag, adding sliders
 * or a toggle when they are unconnected. It builds a MeshMultiMaterial, subdivides it, and passes
 * both the separated meshes and the whole mesh through the licence singleton before output. The
 * colorMeshes flag is saved through Write and Read and flipped from the context menu; it decides
 * whether the separate meshes are coloured randomly.
 */
using System;
using System.Collections.Generic;

using System.Drawing;

using Grasshopper.Kernel;

using Rhino.Geometry;
// <Custom using>
using ELDEREX;
using System.Linq;
using Grasshopper.Kernel.Data;
// </Custom using>
namespace Nautilus
{
  public class MeshSubdivideWithMaterialsComponent : GH_Component
  {
    private GH_Document GrasshopperDocument;
    private IGH_Component Component;
    /// <summary>
    /// Instance state rather than an input: it survives save and load under the "Color Meshes" key,
    /// and each menu toggle re-solves the component.
    /// </summary>
    bool colorMeshes = true;

    public MeshSubdivideWithMaterialsComponent()
      : base("Subdivide With Materials", "SubdivideMeshMat", "Subdivide a mesh using Catmull & Clark, each face can have an index in order to group parts of mesh", "Nautilus", "Mesh")
    {
    }

    public override GH_Exposure Exposure
    {
      get
      {
        if (ELDEREX.SingletonLicence.Instance.GetLicenceLevel() < 1) return GH_Exposure.hidden;
        return GH_Exposure.senary;
      }
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);
      pManager.AddIntegerParameter("Materials", "Mf", "Index of metrials per face, by default a single material", GH_ParamAccess.list);
      pManager.AddIntegerParameter("Level", "Ls", "The number of subdividing iterations [0, 1, 2, 4]", GH_ParamAccess.item, 0);
      pManager.AddNumberParameter("Factor", "F", "Factor of smoothness [0,1]", GH_ParamAccess.item, 1);
      pManager.AddBooleanParameter("FixedBorder", "Fb", "If fixed not smoothed", GH_ParamAccess.item, true);

    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddMeshParameter("Meshes", "Mm", "Mesh Part foreach Material", GH_ParamAccess.list);
      pManager.AddMeshParameter("Mesh", "M", "Mesh (hidden)", GH_ParamAccess.item);
      pManager.HideParameter(1);

    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      if (ELDEREX.SingletonLicence.Instance.GetLicenceLevel() < 1)
      {
        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Licence < 1 => Component will output partial results");
      }

      Component = this;
      GrasshopperDocument = this.OnPingDocument();

      Mesh? meshInit = null;
      if (!DA.GetData(0, ref meshInit)) return;
      // The return value is not checked, so an unconnected input leaves an empty list for the next
      // line to fill.
      List<int> materials = new List<int>();  DA.GetDataList(1, materials);
      // Pads only and never trims. With 4 materials on a 6-face mesh, FillListRepeatLast is asked
      // for 6 entries with fill value 0; a list of 6 or more passes through unchanged.
      if (materials.Count < meshInit.Faces.Count) materials = Tools.FillListRepeatLast(materials, meshInit.Faces.Count, 0);

      // When unconnected, the level input gets a slider with bounds 0 and 2, and the factor input
      // gets one with bounds 0 and 1.
      int level = 0; var _TmpParamIndex = 2; if (Component.Params.Input[_TmpParamIndex].SourceCount == 0) InputTools.Slider(ref Component, ref GrasshopperDocument, _TmpParamIndex, 11f, 0, 2, 0, level); DA.GetData(_TmpParamIndex, ref level);
      double factor = 1; _TmpParamIndex = 3; if (Component.Params.Input[_TmpParamIndex].SourceCount == 0) InputTools.Slider(ref Component, ref GrasshopperDocument, _TmpParamIndex, 11f, 0, 1, 2, factor); DA.GetData(_TmpParamIndex, ref factor);
      bool fixedBorders = true; _TmpParamIndex = 4; if (Component.Params.Input[_TmpParamIndex].SourceCount == 0) InputTools.ToggleButton(ref Component, ref GrasshopperDocument, _TmpParamIndex, 11f, fixedBorders); DA.GetData(_TmpParamIndex, ref fixedBorders);
      


      // The fixed-border flag decides whether the border is smoothed; 0.01 and 5 are passed as
      // fixed arguments.
      MeshMultiMaterial multiMesh = new MeshMultiMaterial(meshInit, materials,fixedBorders, 0.01, 5);
      // GetSubdividedMesh returns a MeshMultiMaterial that replaces the local, so the calls below
      // work on the subdivided result.
      multiMesh = multiMesh.GetSubdividedMesh(level, factor);
      int licence = 1; 
      var listMeshes= SingletonLicence.Instance.ApplyLicenceToListOfMeshes(multiMesh.GetSeparateMeshes().ToList(), licence);

      if (colorMeshes)
        DA.SetDataList(0, ELDEREX.MeshTools.ColorMeshesRandomlySystemColor(listMeshes, licence));
      else
        DA.SetDataList(0, listMeshes);
      // This output is hidden in RegisterOutputParams but is still set on every solve.
      DA.SetData(1, SingletonLicence.Instance.ApplyLicenceToMesh(multiMesh.GetMesh(), licence));
    }

    protected override System.Drawing.Bitmap Icon => Properties.Resources.SubdivideMultimaterialMeshComponent;

    public override Guid ComponentGuid => new Guid("4D4D7BFC-C2C2-4BE9-B20A-8FEF65F71049");




    public override bool Write(GH_IO.Serialization.GH_IWriter writer)
    {
      writer.SetBoolean("Color Meshes", colorMeshes);
      return base.Write(writer);
    }

    public override bool Read(GH_IO.Serialization.GH_IReader reader)
    {
      // Reset before reading so that files saved without the key load with colouring on.
      colorMeshes = true;
      reader.TryGetBoolean("Color Meshes", ref colorMeshes);
      return base.Read(reader);
    }

    protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
    {
      base.AppendAdditionalComponentMenuItems(menu);
      Menu_AppendItem(menu, "Color Meshes", FooHandler, true, colorMeshes).ToolTipText = "Color Meshes";

    }

    /// <summary>
    /// Toggles colouring and expires the solution so the outputs are recomputed with the new
    /// setting.
    /// </summary>
    protected void FooHandler(Object sender, EventArgs e)
    {
      colorMeshes = !colorMeshes;
      this.ExpireSolution(true);
    }
  }
}
