using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;

namespace ELDEREX
{
  /// <summary>
  /// A vector field whose three components are user-supplied scalar equations
  /// in terms of <c>x</c>, <c>y</c>, <c>z</c>.
  /// </summary>
  public sealed class FieldFromEquation : GH_FieldElement
  {
    /// <summary>
    /// The source strings are kept so Duplicate can rebuild the field from the same three
    /// equations.
    /// </summary>
    private string equation_x;
    private string equation_y;
    private string equation_z;

    private FunctionFromText functionFromText_x;
    private FunctionFromText functionFromText_y;
    private FunctionFromText functionFromText_z;

    public FieldFromEquation(string arg_equation_x, string arg_equation_y, string arg_equation_z)
    {
      equation_x = arg_equation_x;
      equation_y = arg_equation_y;
      equation_z = arg_equation_z;

      // The variable list order x, y, z must match the argument order that Force passes to
      // Evaluate.
      functionFromText_x = new FunctionFromText(equation_x, new List<string> { "x", "y", "z" });
      functionFromText_y = new FunctionFromText(equation_y, new List<string> { "x", "y", "z" });
      functionFromText_z = new FunctionFromText(equation_z, new List<string> { "x", "y", "z" });
    }

    /// <summary>
    /// Every instance returns the same fixed identifier, whatever its equations.
    /// </summary>
    public override Guid ElementGuid => new Guid("0687533C-95BE-4A58-AEED-58D46D5AF0A4");

    /// <summary>
    /// The box is a fixed cube, 20 units on each edge, and does not depend on the equations.
    /// </summary>
    public override BoundingBox BoundingBox
      => new BoundingBox(new Point3d(-10, -10, -10), new Point3d(10, 10, 10));

    /// <summary>
    /// New FunctionFromText objects are built from the stored strings, so the copy shares none with
    /// this field.
    /// </summary>
    public override IGH_FieldElement Duplicate()
      => new FieldFromEquation(equation_x, equation_y, equation_z);

    /// <summary>
    /// Each component is evaluated on its own. At point (1, 2, 3), every Evaluate call receives x =
    /// 1, y = 2, z = 3.
    /// </summary>
    public override Vector3d Force(Point3d pt)
      => new Vector3d(
        functionFromText_x.Evaluate(pt.X, pt.Y, pt.Z),
        functionFromText_y.Evaluate(pt.X, pt.Y, pt.Z),
        functionFromText_z.Evaluate(pt.X, pt.Y, pt.Z)
      );
  }
}
