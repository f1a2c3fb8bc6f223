/*
 * Carries points from near one mesh onto a second mesh with the same vertex and face counts. By
 * default each point keeps its height off the surface; with the Project flag it is projected
 * instead. After the count check, a MeshPingPong built from the two meshes maps each branch of the
 * input point tree. The mapped points go to an output tree under the same branch paths. Points
 * that cannot be mapped come back as Point3d.Unset, which raises a single warning.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using ELDEREX;
using Rhino.Geometry;

using Nautilus.Properties;

namespace Nautilus
{
    public class MeshMapComponent : GH_Component
    {
        public MeshMapComponent() : base("Mesh Map", "MeshMap3d", "Map points from one triangular mesh to another triangular mesh havaing the same topology, same as MeshMap from Kangaroo but take also the height of the point", "Nautilus", "Mesh")
        {
        }

        // Exposure
        public override GH_Exposure Exposure { get { return GH_Exposure.secondary; } }

        // Input Parameters
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh From", "Mfrom", "Mesh to map from", GH_ParamAccess.item);
            pManager.AddMeshParameter("Mesh To", "Mto", "Mesh to map to", GH_ParamAccess.item);
            pManager.AddPointParameter("Points", "PtFrom", "Points that are near the Mesh From", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Distance", "D", "MAximum search distance", GH_ParamAccess.item, 10);
            pManager.AddBooleanParameter("Project", "P", "If true points will be projected on the mesh, so the tool will be like MeshMap from Kangaroo", GH_ParamAccess.item, false);
        }

        // Output Parameters
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Points To", "PtTo", "Cut Meshes", GH_ParamAccess.tree);
        }




        // Main Execution Run
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh meshFrom = null;
            if (!DA.GetData(0, ref meshFrom))
                return;
            Mesh meshTo = null;
            if (!DA.GetData(1, ref meshTo))
                return;
            // Only vertex and face counts are compared, not how the faces connect. Meshes that
            // share counts but differ in connectivity pass this check.
            if (meshTo.Vertices.Count != meshFrom.Vertices.Count || meshTo.Faces.Count != meshFrom.Faces.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Meshes MUST have the same topology, same number of vertices and same number of faces");
                return;
            }

            GH_Structure<GH_Point> pointsTree;
            if (!DA.GetDataTree(2, out pointsTree))
                return;

            double distance = 10.0;
            DA.GetData(3, ref distance);

            bool project = false;
            DA.GetData(4, ref project);

            MeshPingPong MeshMap = new MeshPingPong(meshFrom, meshTo);
            // Converting to a DataTree gives both branch paths and point lists. Each output branch
            // reuses its input path, so the output structure lines up item for item with the
            // input.
            DataTree<Point3d> GridInTree = GrasshopperTools.GH_Structure_Point_to_DataTree(pointsTree);
            DataTree<Point3d> GridOutTree = new DataTree<Rhino.Geometry.Point3d>();
            bool undefined = false;
            for (int i = 0; i < GridInTree.BranchCount; i++)
            {
                // distance limits how far from Mesh From a point may lie and still be mapped.
                // project switches to plain surface projection.
                List<Point3d> PointsHorizonatlMapped = MeshMap.GetPointsFromTo(GridInTree.Branch(i), distance, project);
                GridOutTree.AddRange(PointsHorizonatlMapped, GridInTree.Path(i));
                // The scan stops at the first Unset point in a branch. One flag is enough, because
                // only one warning is raised for the whole tree.
                foreach (Point3d P in PointsHorizonatlMapped)
                {
                    // Unset marks a point the mapper could not place, which the warning below puts
                    // down to distance from Mesh From.
                    if (P == Point3d.Unset)
                    {
                        undefined = true;
                        break;
                    }
                }
            }

            if (undefined)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Some points are undefined, they must be too far from the Mesh From");
            DA.SetDataTree(0, GridOutTree);

        }



        // Icon
        protected override Bitmap Icon
        {
            get
            {

                return Resources.MeshMapComponent;

            }
        }

        // GUID
        public override Guid ComponentGuid
        {
            get { return new Guid("01128DC4-A9C0-4B8F-A135-473B6C6C550C"); }
        }
    }
}
