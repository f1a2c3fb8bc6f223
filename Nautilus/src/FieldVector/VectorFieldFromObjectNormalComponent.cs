/*
 * Merges the input geometry into one mesh and builds a vector field from it. At a query point the
 * field takes the mesh normal at the closest mesh point, tilts and turns it by two angles given in
 * degrees, and scales it by a falloff of the distance to the mesh. The same mesh, angles and
 * falloff go into a FieldNormal wrapped in a GH_Field for the first output. The second output is a
 * plain Func<Point3d, Vector3d> closure built here, which captures that same mesh instance.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using ELDEREX;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Nautilus.FieldVector
{
    public class VectorFieldFromObjectNormalComponent : GH_Component
    {
        public VectorFieldFromObjectNormalComponent()
          : base(
                "Normal Vector Field",
                "Normal VF",
                "Generate a normal vector field from a geometry",
                "Nautilus",
                "Field Vector")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Objects", "Objects", "Objects that will be used and transformed to a single mesh, then the Vector Field wil output the mesh normal at closest point on mesh", GH_ParamAccess.list);
            pManager.AddNumberParameter("Angle To Slope Deg", "aS", "Angle to Slope in degree, 0 for normal, 90 for slope ... ", GH_ParamAccess.item);
            pManager.AddNumberParameter("Angle Around Deg", "aA", "Angle to turn around Normal", GH_ParamAccess.item);
            pManager.AddGenericParameter("F(d)", "F(d)", "Falloff function versus distance, Agnostic function y = f(x), Func<double, double>,  but could be a GraphMapper(don't forget to put a number as input of Graph Mapper), a curve in XY plane, a number, by default Exp(-d²)", GH_ParamAccess.item); 
            // Only the geometry list is required. The angles default to 0 and the falloff to
            // Exp(-d²) inside SolveInstance.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddFieldParameter("Field", "F", "Field", GH_ParamAccess.item);
            pManager.AddGenericParameter("Agnostic Field", "agF", "Agnostic Field Func<Point3d, ", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var geos = new List<IGH_GeometricGoo>();
            if (!DA.GetDataList(0, geos)) return;
            double angle1 = 0.0;
            DA.GetData(1, ref angle1);
            double angle2 = 0.0;
            DA.GetData(2, ref angle2);
            IGH_Goo goo = null;
            DA.GetData(3, ref goo);
            Func<double, double> function_falloff_vs_distance = null;
            if (goo != null) { 
                // A fixed sample count of 100 is used when the falloff has to be sampled, for
                // example when it comes from a curve.
                function_falloff_vs_distance = GrasshopperTools.GetAgnosticFunctionFromParam(Params.Input[3], goo, 100);
            }
            // This branch also covers an input that was given but could not be converted. The
            // default Exp(-d²) gives 1 on the mesh, about 0.368 at distance 1 and about 0.018 at
            // distance 2.
            if (function_falloff_vs_distance == null) { 
                function_falloff_vs_distance = (t) => Math.Exp(-t*t);
            }
            var mesh = new Mesh();

            for (int i = 0; i < geos.Count; i++)
            {
                if (geos[i] != null)
                {
                    Mesh M = null;
                    // Geometry that cannot be converted to a mesh is skipped without a message.
                    // All the other pieces are appended into the one mesh.
                    if (GH_Convert.ToMesh(geos[i], ref M, GH_Conversion.Both))
                    {
                        mesh.Append(M);
                    }
                }
            }
            // With no usable geometry the mesh stays empty and neither output is set.
            if (mesh.Vertices.Count > 0)
            {
                // NormalAt relies on vertex normals, so they are rebuilt whenever their count does
                // not match the vertex count.
                if (mesh.Vertices.Count != mesh.Normals.Count)
                {
                    mesh.RebuildNormals();
                }
                Func<Point3d, Vector3d> func = (Point3d pt) =>
                {
                    // A maximum distance of 0 makes the closest-point search run with no distance
                    // limit.
                    var meshpoint = mesh.ClosestMeshPoint(pt, 0);
                    var normal = mesh.NormalAt(meshpoint);
                    double distance = pt.DistanceTo(mesh.PointAt(meshpoint));
                    // The axis is perpendicular to both the normal and world Z. When the normal is
                    // parallel to Z, the cross product is zero and both rotations are skipped, so
                    // the plain normal is returned.
                    var rotationAxis = Vector3d.CrossProduct(normal, Vector3d.ZAxis);
                    Vector3d result = normal;
                    if(rotationAxis.Length > double.Epsilon)
                    {
                        // Degrees are converted to radians, so 90 becomes π/2. The first rotation
                        // tilts the normal within the plane it shares with Z. The second then
                        // turns the result around the original normal.
                        result.Rotate((angle1 * Math.PI) / 180, rotationAxis);
                        result.Rotate((angle2 * Math.PI) / 180, normal);
                    }
                    // The length of the returned vector is the falloff value times the length of
                    // the normal.
                    return result * function_falloff_vs_distance(distance);
                };

                var goo2 = new GH_Field();
                goo2.Elements.Add(new FieldNormal(mesh, function_falloff_vs_distance, angle1, angle2));
                DA.SetData(0, goo2);
                DA.SetData(1, func);
            }
        }

        protected override System.Drawing.Bitmap Icon => (System.Drawing.Bitmap)Nautilus.Properties.Resources.ResourceManager.GetObject("ScalarFieldNormal");
        public override Guid ComponentGuid => new Guid("2D303324-CC6D-48BB-A4DD-8B7B24820590");
    }
}
