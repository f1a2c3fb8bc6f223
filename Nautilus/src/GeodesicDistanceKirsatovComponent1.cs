/*
 * Computes exact geodesic distances from a set of source points to every vertex of a mesh using
 * ELDEREX.GeodesicExact, and also returns the points and edges the algorithm reports.
 * SolveInstance triangulates a copy of the mesh and snaps each input point onto it. Each snapped
 * point is classified as a face point or a vertex point, and all of them are then propagated
 * together into one distance array.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.Collections;
using Grasshopper.Kernel.Types;
using Rhino.Display;

using System.Drawing;
using ELDEREX;
using ELDEREX.GeodesicExact;

namespace Nautilus
{
    public class GeodesicDistanceKirsatovComponent1 : GH_Component
    {
        public GeodesicDistanceKirsatovComponent1()
            : base("Geodesic Distances Kirsanov", "GeodDistK", "Calculate geodesic distance using the code from Kirsanov",
                "Nautilus", "xTest")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);
            pManager.AddPointParameter("Points", "Pts",
                "List of points that will be used as 0 of the distance, points will be projected on mesh",
                GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Distances", "dw", "distance on each vertex", GH_ParamAccess.list);
            pManager.AddPointParameter("pts", "pts", "mesh points", GH_ParamAccess.list);
            pManager.AddLineParameter("mEdges", "mEdges", "egdes", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh mesh = null;
            if (!DA.GetData (0, ref mesh)) return;
            var points = new List<Point3d>();
            DA.GetDataList(1, points);
            // Stops with no outputs when the mesh is missing or invalid, or no points are given.
            if (mesh == null || !mesh.IsValid || points == null || points.Count == 0) return;

            // Working on a duplicate leaves the input mesh untouched by the triangulation.
            // Distances are indexed by the vertices of the GeodesicMesh built from this copy.
            Mesh mesht = mesh.DuplicateMesh();
            mesht.Faces.ConvertQuadsToTriangles();
            
            GeodesicMesh gmesh = new GeodesicMesh(mesht);
            double[] distances = new double[gmesh.Vertices.Count];

            // init all infinity
            for (int i = 0; i < distances.Length; i++)
            {
                // Double.MaxValue marks a vertex with no distance yet; any vertex still holding it
                // after propagation was not assigned one.
                distances[i] = Double.MaxValue;
            }

            List<SurfacePoint> sources = new List<SurfacePoint>();
            // do every point separately

            #region Mesh Points

            foreach (Point3d point in points)
            {
                // A maximum distance of 0 means no limit in RhinoCommon, so every point projects
                // onto the mesh; a null result drops that point.
                MeshPoint meshpoint = mesht.ClosestMeshPoint(point, 0);
                if (meshpoint!=null)
                {
                    PointType pointType = PointType.Face;
                    int index = meshpoint.FaceIndex;
                    double u = meshpoint.T[0];
                    double v = meshpoint.T[1];
                    double w = meshpoint.T[2];
                    // Barycentric test for a corner. T = (1, 0, 0) or (0, 0, 1) makes a vertex
                    // point, while T = (0, 0.4, 0.6) lies on an edge and stays a face point with
                    // the face index.
                    if (u == 1.0 || u == 0.0)
                    {
                        if (v == 1.0 || v == 0.0 || w == 1.0 || w == 0.0)
                        {
                            pointType = PointType.Vertex;
                            // Picks the corner the projected point coincides with within 1e-8. If
                            // A and B both miss, the point is taken as corner C.
                            if (meshpoint.Point.DistanceTo(mesht.Vertices[mesht.Faces[meshpoint.FaceIndex].A]) < 0.00000001)
                            {
                                index = mesht.Faces[meshpoint.FaceIndex].A;
                            }

                            else if (meshpoint.Point.DistanceTo(mesht.Vertices[mesht.Faces[meshpoint.FaceIndex].B]) < 0.00000001)
                            {
                                index = mesht.Faces[meshpoint.FaceIndex].B;
                            }

                            else
                            {
                                index = mesht.Faces[meshpoint.FaceIndex].C;
                            }
                        }
                    }


                    SurfacePoint sp = new SurfacePoint(meshpoint.Point, pointType, index);
                    sources.Add(sp);
                }
            }
            GeodesicAlgorithmExact algorithm = new GeodesicAlgorithmExact(gmesh);
         
            // All sources go into one propagation, so each vertex receives its distance to the
            // nearest source.
            algorithm.Propagate(sources, ref distances);
            DA.SetDataList(0, distances);
            DA.SetDataList(1, algorithm.GetPoints());
            DA.SetDataList(2, algorithm.GetEdges());
            #endregion
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("CD3D5896-658F-4E41-BE37-5AA7E3253862");
    }
}
