using Eto.Forms;
using Grasshopper.Kernel;
using ELDEREX;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Nautilus.MeshMake
{
    /// <summary>
    /// Grasshopper component that finds lakes on a mesh, using either vertex heights or per-vertex
    /// weights as the level.
    /// </summary>
    public class MeshLakeComponent : GH_Component
    {
        public MeshLakeComponent()
          : base("Lake", "Lake", "Find Lakes in Meshes", "Nautilus", "Mesh") { }

        /// <summary>            
        /// Sets the exposure of the component in the toolbar.            
        /// </summary>            
        public override GH_Exposure Exposure => GH_Exposure.septenary;


        /// <summary>            
        /// Registers all the input parameters for this component.            
        /// </summary>            
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The description says the mesh must be welded; faces are triangulated before the
            // search starts.
            pManager.AddMeshParameter("Mesh", "M", "Mesh, mesh must be welded, and it will be triangulated", GH_ParamAccess.item);
            pManager.AddNumberParameter("Weigts Vertices", "Wv", "Weigts on Vertices, a double for each vertex of the mesh, if not present it will be the height of each vertex", GH_ParamAccess.list);
            // Weights are optional, and with fewer weights than vertices the vertex heights are
            // used instead.
            this.Params.Input[1].Optional = true;
            // The border height default of -10000 is passed on as given.
            pManager.AddNumberParameter("Border Height", "Bh", "Border Height", GH_ParamAccess.item, -10000.0);
            pManager.AddNumberParameter("Epsilon", "Eps", "Epsilon 1e-6", GH_ParamAccess.item, 1e-6);
        }

        /// <summary>            
        /// Registers all the output parameters for this component.            
        /// </summary>            
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("LakesTop", "LakesT", "Lakes Surface, if it come from a Topgraphy, UV indicates a relative depth", GH_ParamAccess.list);
            pManager.AddMeshParameter("LakesBottom", "LakesB", "Lakes Bottom", GH_ParamAccess.list);
            pManager.AddMeshParameter("LakesLateral", "LakesL", "Lakes Lateral", GH_ParamAccess.list);
            pManager.AddNumberParameter("Depth Max", "DM", "Lakes depth max", GH_ParamAccess.item);
        }

        /// <summary>            
        /// This is the method that actually does the work.            
        /// </summary>            
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and             
        /// to store data in output parameters.</param>            
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh mesh = null;
            if (!DA.GetData(0, ref mesh)) { return; }
            // This triangulates a copy of the mesh received from the input, before the lake search
            // sees it.
            mesh = mesh.DuplicateMesh();
            mesh.Faces.ConvertQuadsToTriangles();

            var weights = new List<double>();
            DA.GetDataList(1, weights);


            double borderHeight = -10000.0;
            DA.GetData(2, ref borderHeight);

            double epsilon = 1e-6;
            DA.GetData(3, ref epsilon);

            // A weight list that is too short is silently ignored rather than padded, so a partial
            // list gives the same result as no list.
            if (weights == null || weights.Count < mesh.Vertices.Count)
            {
                // In this overload Item1 is the bottom, Item2 the top surface, Item3 the lateral
                // meshes and Item4 the maximum depth.
                var results = ELDEREX.MeshLakeGemini.ExtractHydrologicalLakes(mesh, borderHeight, epsilon);
                DA.SetDataList(0, results.Item2);
                DA.SetDataList(1, results.Item1);
                DA.SetDataList(2, results.Item3);
                DA.SetData(3, results.Item4);
            }
            else if(weights != null && weights.Count >= mesh.Vertices.Count)
            {
                // The weighted overload returns a different tuple: Item1 goes to both top and
                // bottom, the lateral output is left empty, and Item3 is the depth.
                var results = ELDEREX.MeshLakeGemini.ExtractHydrologicalLakes(mesh, weights, borderHeight, epsilon);
                DA.SetDataList(0, results.Item1);
                DA.SetDataList(1, results.Item1);
                DA.SetData(3, results.Item3);
            }

        }

        /// <summary>            
        /// Provides an Icon for every component that will be visible in the User Interface.            
        /// Icons need to be 24x24 pixels.  You can add image files to your project resources           
        /// and access them like this:           
        /// return Resources.IconForThisComponent;           
        /// </summary>            
        protected override System.Drawing.Bitmap Icon => Nautilus.Properties.Resources.Lake;

        /// <summary>            
        /// Each component must have a unique Guid to identify it.             
        /// It is vital this Guid doesn't change otherwise old ghx files             
        /// that use the old ID will partially fail during loading.             
        /// </summary>            
        public override Guid ComponentGuid => new Guid("A29FB35F-4821-4465-8BD4-D9BE990817EC");
    }
}
