/*
 * Builds a Delaunay triangle mesh from 3D points that lie roughly on a plane. It fits a plane to
 * the points, maps them onto world XY, and drops points whose flattened positions coincide
 * exactly. It triangulates the flattened points with VoronoiLib, then swaps the flat vertices back
 * for the original 3D points, so the mesh follows the input surface.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper;
using Rhino;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Expressions;
using Grasshopper.Kernel.Parameters;
using ELDEREX;
using VoronoiLib;

namespace Nautilus
{
    public class DelaunayComponent : GH_Component
    {
        public override GH_Exposure Exposure => GH_Exposure.obscure;

        public DelaunayComponent()
          : base("Delaunay2D", "DelaunayBW", "Create a mesh using Delaunay triangulation Bowyer–Watson algorithm", "Nautilus", "xTest")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "P", "List of points", GH_ParamAccess.list);
           
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPlaneParameter("Plane", "Pl", "Plane used for the projection of points", GH_ParamAccess.item);
            pManager.AddPointParameter("Points used", "Pts", "Points used", GH_ParamAccess.list);
            pManager.AddMeshParameter("Mesh", "M", "Delaunay Mesh using Bowyer–Watson algorithm", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Point3d> point3ds = new List<Point3d>();
            if (DA.GetDataList<Point3d>(0, point3ds) == false) return;

            // Minimum of 3 points required.
            if (point3ds.Count < 3) return;

            // Project points to a plane
            Rhino.Geometry.Plane projectedPlane;
            // A failed fit ends the solve without setting any output, just as fewer than 3 points
            // does.
            if (Plane.FitPlaneToPoints(point3ds, out projectedPlane) == PlaneFitResult.Failure)
                return;

            // Calculate transformation
            Transform toXYPlane = Transform.PlaneToPlane(projectedPlane, Plane.WorldXY);

            // Project points to plane and filter them on duplicates (based on 2D).
            HashSet<Point3d> projectedPoint3DSet = new HashSet<Point3d>();
            // Holds the input point for each flattened point that was new to the set, in the same
            // order. If (1,2,5) and (1,2,7) both flatten to (1,2,0), only the first one is kept
            // and the second is dropped.
            List<Point3d> FilteredOriginalPoints = new List<Point3d>();
            foreach (var pt in point3ds)
            {
                var temp = pt;
                temp.Transform(toXYPlane);
                if (projectedPoint3DSet.Add(new Point3d(temp.X, temp.Y, 0)))
                {
                    FilteredOriginalPoints.Add(pt);
                }
            }

            // Building the mesh from the projected set and then loading FilteredOriginalPoints as
            // its vertices only keeps faces correct if mesh vertex i is the i-th kept projected
            // point.
            var mesh = VoronoiLib.DelaunayUtils.GetDelaunayMesh(projectedPoint3DSet.ToList());
            mesh.Vertices.Clear();
            mesh.Vertices.AddVertices(FilteredOriginalPoints);
            // With an angle tolerance of 0, vertices are split at every edge where the
            // neighbouring faces are not coplanar, so each such face shades flat.
            mesh.Unweld(0.0, true);
            // The fitted plane and the kept points are output so they can be matched against the
            // mesh vertices.
            DA.SetData(0, projectedPlane);
            DA.SetDataList(1, FilteredOriginalPoints);
            DA.SetData(2, mesh);
        }

        protected override Bitmap Icon => Properties.Resources.DelaunayComponen;

        public override Guid ComponentGuid => new Guid("7C0E9BA0-EA9B-49C2-9D5D-8F4F14ADA349");
    }
}
