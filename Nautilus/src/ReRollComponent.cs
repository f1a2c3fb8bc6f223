/*
 * Rebuilds a 3D mesh from 2D border and hole curves placed over its flattened counterpart. A
 * MeshFlatten is built from the original and flattened meshes, and then produces the output mesh
 * from the curves. The licence level is checked in three places: the constructor, the toolbar
 * exposure and SolveInstance, which only reports an error and keeps running.
 */
using ELDEREX;
using Nautilus.Properties;
using GH_IO;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Nautilus
{
    public class ReRollComponent : GH_Component
    {
        public ReRollComponent() : base("ReRoll objects onto a 3d mesh", "ReRoll", "Make a 3d mesh using 2d curves borders and holes placed on the unrolled mesh", "Nautilus", "Make")
        {
            // Sets Hidden, which turns off this component's preview, when the absolute licence
            // level is below 1, for example 0.
            if (Math.Abs(SingletonLicence.Instance.GetLicenceLevel()) < 1) Hidden = true;
        }

        public override GH_Exposure Exposure { 
            get { 
                int level = SingletonLicence.Instance.GetLicenceLevel();
                // Uses the absolute value, so a level of -2 still shows the component in the
                // secondary group.
                if (Math.Abs(level) < 1) return GH_Exposure.hidden;
                return GH_Exposure.secondary;   
            } 
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("MeshFrom", "Mfrom", "3d initial mesh", GH_ParamAccess.item);
            pManager.AddMeshParameter("MeshFlattened", "Mflat", "2d flattened/unrolled mesh", GH_ParamAccess.item);
            pManager.AddCurveParameter("Borders", "B", "Curves representing borders of the 2D mesh", GH_ParamAccess.list);
            pManager.AddCurveParameter("Holes", "H", "Curves representing holes on the 2D mesh", GH_ParamAccess.list);
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance ", GH_ParamAccess.item, 0.1);
            pManager.AddNumberParameter("Max Distance", "D", "Maximum distance from the border of the mesh", GH_ParamAccess.item, 1.0);
            
            // Inputs 2 to 5 are optional, so only the two meshes are needed for a solve.
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Meshes", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // This test uses the signed level, so a negative level such as -2 raises the error
            // even though the component is visible; the solve then continues.
            if (SingletonLicence.Instance.GetLicenceLevel() < 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Licence < 1 => Component will output partial results");
            }

            Mesh meshFrom = null;
            if (!DA.GetData(0, ref meshFrom)) return;

            Mesh meshFlattened = null;
            if (!DA.GetData(1, ref meshFlattened)) return;

            List<Curve> curves2D = new List<Curve>();
            // A missing curve list is replaced with a fresh empty list and the solve goes on.
            if (!DA.GetDataList(2, curves2D)) { curves2D = new List<Curve>(); }

            List<Curve> holes2D = new List<Curve>();
            if (!DA.GetDataList(3, holes2D)) { holes2D = new List<Curve>(); }

            double T = 0.1;
            DA.GetData(4, ref T);
            // When the input is unconnected, the parameter default of 1.0 is read, so 1000 stays
            // only if the read fails.
            double maxDist = 1000;
            DA.GetData(5, ref maxDist);

            bool preserveTopology = true;
            // mode chooses the reconstruction method; with 1, the output comes from
            // MakeMeshWith2dCurvesNoFaceUse, which also takes maxDist.
            int mode = 1;

            MeshFlatten mf = new MeshFlatten(meshFrom, meshFlattened);
            if (mode == 0)
            {
                var mesh = mf.MakeMeshWith2dCurves(curves2D, holes2D, T, preserveTopology);
                DA.SetData(0, mesh);
            }
                
            if (mode == 1)
            {
                var mesh = mf.MakeMeshWith2dCurvesNoFaceUse(curves2D, holes2D, maxDist, T, preserveTopology);
                DA.SetData(0, mesh);
            }
        }

        protected override System.Drawing.Bitmap Icon => Resources.ReRollComponent;
        public override Guid ComponentGuid => new Guid("41F94B0E-20CE-40A0-AA5B-32F6C2705196");
    }
}
