/*
 * Grasshopper component that builds a torus mesh with twists and bumps and places it on a plane.
 * SolveInstance reads the plane, the two radii, and two division counts, each clamped to 4..5000
 * with a blank-level message. It also reads the twist count, bump size and bump count, builds the
 * mesh around the world XY origin with MeshTools, then maps it from World XY onto the input plane.
 * The withUV flag is toggled from the context menu and saved with the document; it selects the UV
 * variant of the builder.
 */
using System;

using System.Drawing;

using Grasshopper.Kernel;

using Rhino.Geometry;
// <Custom using>
using Nautilus.Properties;
using ELDEREX;
// </Custom using>
namespace Nautilus
{
  public class MeshTwistedTorusComponent : GH_Component
  {
    /// <summary>
    /// Instance state, not an input. It is saved under "Mesh with UV", and flipping it from the
    /// menu re-solves the component.
    /// </summary>
    bool withUV = true;

    public MeshTwistedTorusComponent()
      : base("Twisted Torus", "TwistedTorus", "Mesh torus that could be twisted and deformed, There is a UV and no UV version (right click on component)", "Nautilus", "Mesh")
    {
    }

    public override GH_Exposure Exposure => GH_Exposure.primary;


    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddPlaneParameter("Plane", "P", "Plane used to position the torus", GH_ParamAccess.item, Plane.WorldXY);
      pManager.AddNumberParameter("Main Radius", "R1", "Main radius of Torus", GH_ParamAccess.item, 10);
      pManager.AddIntegerParameter("Number of division", "N1", "Divisions on main radius [4, 5000]", GH_ParamAccess.item, 100);
      pManager.AddNumberParameter("Second Radius", "R2", "Second Radius of Torus", GH_ParamAccess.item, 2);
      pManager.AddIntegerParameter("Number of division", "N2", "Divisions on second radius [4, 5000]", GH_ParamAccess.item, 100);
      pManager.AddIntegerParameter("Number of twists", "T", "Number of twists", GH_ParamAccess.item, 1);
      pManager.AddNumberParameter("Bump coefficient", "H", "Bump", GH_ParamAccess.item, 0);
      pManager.AddIntegerParameter("Number of bumps", "N", "Number of bumps", GH_ParamAccess.item,1);
    }


    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddMeshParameter("Torus", "T", "Twisted Torus", GH_ParamAccess.item);
    }


    protected override void SolveInstance(IGH_DataAccess DA)
    {
      Plane plane = Plane.WorldXY; DA.GetData(0, ref plane);
      double radius1 = 10.0; DA.GetData(1, ref radius1);
      int nR1 = 100;
      DA.GetData(2, ref nR1);
      // Clamping example: N1 = 2 becomes 4 and N1 = 8000 becomes 5000, each with a Blank-level
      // message shown on the component.
      if (nR1 < 4)
      {
        nR1 = 4;
        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "number of divisions nR1 limited to 4");
      }
      if (nR1 > 5000)
      {
        nR1 = 5000;
        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "number of divisions nR1 limited to 5000");
      }

      double radius2 = 2; DA.GetData(3, ref radius2);
      int nR2 = 100;
      DA.GetData(4, ref nR2);
      // Same clamping as for nR1, applied to the divisions around the second radius.
      if (nR2 < 4)
      {
        nR2 = 4;
        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "number of divisions nR2 limited to 4");
      }
      if (nR2 > 5000)
      {
        nR2 = 5000;
        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "number of divisions nR2 limited to 5000");
      }
      // Twist count, bump size and bump count are passed on without range checks.
      int numberOfTwists = 1;DA.GetData(5, ref numberOfTwists);

      double bumpSize = 2;DA.GetData(6, ref bumpSize);
      int numberOfBumps = 1;

      DA.GetData(7, ref numberOfBumps);
      // This line builds the torus on every solve; when withUV is set, the block below replaces it
      // with the UV version built from the same arguments.
      Mesh meshTorus = MeshTools.TwistedTorusMesh(radius1, nR1, radius2, nR2, numberOfTwists, bumpSize, numberOfBumps);

      if (withUV)
      {
        meshTorus = ELDEREX.MeshTools.TwistedTorusMeshWithUV(radius1, nR1, radius2, nR2, numberOfTwists, bumpSize, numberOfBumps);

      }
      // The mesh is built relative to World XY, so mapping World XY onto the input plane places
      // it; with the default plane this is the identity.
      Transform trans = Transform.PlaneToPlane(Plane.WorldXY, plane);
      meshTorus.Transform(trans);
      DA.SetData(0, meshTorus);
    }

    protected override System.Drawing.Bitmap Icon => Nautilus.Properties.Resources.TwistedTorusComponent;


    public override Guid ComponentGuid => new Guid("388CCF39-97A1-47CB-86D7-C07F0B8BDEAA");


    public override bool Write(GH_IO.Serialization.GH_IWriter writer)
    {
      writer.SetBoolean("Mesh with UV", withUV);
      return base.Write(writer);
    }

    public override bool Read(GH_IO.Serialization.GH_IReader reader)
    {
      // Reset before reading so that files without the key open with the UV version.
      withUV = true;
      reader.TryGetBoolean("Mesh with UV", ref withUV);

      return base.Read(reader);
    }


    protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
    {

      base.AppendAdditionalComponentMenuItems(menu);

      Menu_AppendItem(menu, "Mesh with UV", FooHandler, true, withUV).ToolTipText = "Mesh with UV coordinates";

    }

    /// <summary>
    /// Flips between the UV and plain builders and expires the solution so the torus is rebuilt.
    /// </summary>
    protected void FooHandler(Object sender, EventArgs e)
    {
      withUV = !withUV;
      this.ExpireSolution(true);
    }
  }
}
