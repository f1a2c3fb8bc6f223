/*
 * Cuts cylinders with a solid and keeps the cylinder pieces that lie inside it, merged into one
 * mesh. The input geometry is first converted to a mesh. The first circle's plane and the solid's
 * bounding box then set a cylinder height, equal to the largest signed distance from that plane to
 * a box corner. For each circle, a cylinder mesh of that height is split by the solid through
 * MeshCutter. Each piece whose first face centre lies inside the solid is appended to one
 * accumulator mesh, which is written to the single output.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using ELDEREX;
using Nautilus.Properties;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Nautilus.Make.Slices
{
    public class ObjectTCylindersComponent1 : GH_Component
    {
        public ObjectTCylindersComponent1()
          : base("Object To Cylinders", "ToCylinders",
              "Description",
              "Nautilus", "Make")
        {
        }

        public override GH_Exposure Exposure
        {
            get
            {
                // The component is hidden while the absolute licence level is below 1, for example
                // at level 0. Otherwise it shows in the primary section.
                if (Math.Abs(SingletonLicence.Instance.GetLicenceLevel()) < 1)
                    return GH_Exposure.hidden;
                else
                    return GH_Exposure.primary;
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "Geom", "Solid as Brep or Mesh", GH_ParamAccess.item);
            pManager.AddCircleParameter("Circles", "Circles", "List of circle that will be used to make cylinders", GH_ParamAccess.list);
            pManager.AddNumberParameter("Thickness", "Th", "Thickness of the cylinders", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance", GH_ParamAccess.item, 0.01);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // The output uses item access, so the kept pieces from every circle arrive as a single
            // combined mesh.
            pManager.AddMeshParameter("Meshes", "Ms", "Cylinder cutted ass Mesh", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Recuperation des parametres

            IGH_GeometricGoo Geom = null;

            DA.GetData(0, ref Geom);
            Rhino.Geometry.Mesh Solid = null;
            // Secondary conversion lets a Brep or other meshable geometry stand in for a mesh. If
            // conversion fails, the solve stops with an exception, which Grasshopper reports on
            // the component.
            if (!GH_Convert.ToMesh(Geom, ref Solid, GH_Conversion.Secondary))
                throw new Exception("Input geometry could not be converted to a mesh.");

            List<Rhino.Geometry.Circle> Circles = new List<Rhino.Geometry.Circle>();
            DA.GetDataList(1, Circles);
            double Thickness = 1;
            DA.GetData(2, ref Thickness);
            double Tolerance = 0.01;
            DA.GetData(3, ref Tolerance);

            // This check must come before Circles[0] is read below, which needs at least one
            // circle.
            if (Circles.Count == 0)
            {
                throw new Exception("No circles provided.");
            }

            // Only the first circle's plane sizes every cylinder, so circles on other planes still
            // get this same height.
            Rhino.Geometry.Circle refCir = Circles[0];
            Rhino.Geometry.Plane plane = refCir.Plane;

            // Plan de discretisation
            Rhino.Geometry.BoundingBox bbox = Solid.GetBoundingBox(accurate: true);
            // Plane.DistanceTo is signed, so only corners on the normal side raise the maximum.
            // For example, a 10-unit cube resting on the plane gives DistMax = 10, and a solid
            // wholly below the plane leaves it at 0.
            double DistMax = 0;
            for (int i = 0; i < bbox.GetCorners().Length; i++)
            {
                Rhino.Geometry.Point3d v = bbox.GetCorners()[i];
                double Dist = plane.DistanceTo(v);
                if (Dist > DistMax)
                    DistMax = Dist;
            }

            Rhino.Geometry.Mesh AllMeshes = new Rhino.Geometry.Mesh();

            for (int i = 0; i < Circles.Count(); i++)
            {
                // Each cylinder extends DistMax from its circle along the circle's plane normal.
                // It is meshed with 1 segment along its height and 40 around.
                ELDEREX.MeshCutter cutter = new ELDEREX.MeshCutter(Rhino.Geometry.Mesh.CreateFromCylinder(new Rhino.Geometry.Cylinder(Circles[i], DistMax), 1, 40), arg_epsilon: 1e-9);

                List<Rhino.Geometry.Polyline> polylinesOutput = new List<Rhino.Geometry.Polyline>();

                cutter.AddCutter(Solid);

                // The split parameter scales the tolerance by the solid's size and is clamped to
                // [1e-6, 0.1]. For example, 0.01 / 100 gives 1e-4, which is kept, while 0.01 /
                // 0.01 gives 1, which is clamped to 0.1.
                double shortSide = Tolerance / bbox.Diagonal.Length;
                shortSide = Math.Max(1e-6, Math.Min(0.1, shortSide));

                foreach (Rhino.Geometry.Mesh m in cutter.GetSplittedMeshes(shortSide, Tolerance))
                {
                    // Pieces without faces are skipped, because GetFaceCenter(0) needs at least
                    // one face.
                    if (m.Faces.Count > 0)
                    {
                        // Only the first face centre is tested, with tolerance 0.01 and
                        // strictly-inside set to true, so each piece is kept or dropped as a whole
                        // on that one point.
                        if (Solid.IsPointInside(m.Faces.GetFaceCenter(0), 0.01, true))
                            AllMeshes.Append(m);
                    }
                }

                // AllMeshes keeps growing across iterations, and each SetData replaces the output
                // with it, so the value left after the loop holds the pieces from all circles.
                DA.SetData(0, AllMeshes);
            }
        }

        protected override System.Drawing.Bitmap Icon => Resources.NewComponent;

        public override Guid ComponentGuid => new Guid("9D4E1D41-DAD7-4E32-9AA4-6D3FF851CF00");
    }
}
