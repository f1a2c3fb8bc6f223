/*
 * Builds an isosurface mesh of a scalar field sampled on a grid inside a box, plus separate lower
 * and upper cap meshes for the box's sides. SolveInstance reads the box, the field (converted to a
 * Func<Point3d, double> by GrasshopperTools.GetAgnosticScalarField), the NX/NY/NZ resolution and
 * the threshold, then sends them to one of three IsosurfaceCalculator routines chosen by the Type
 * input. The cap outputs come from a second pass. That pass meshes the box faces, samples the
 * field on each side and splits it at the threshold. When inputs 7 to 9 are unconnected,
 * InputTools adds widgets to them, which needs the component and document fields set first.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using ELDEREX;
using Nautilus.Properties;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Nautilus.MeshMake
{
    /// <summary>
    /// Grasshopper component that outputs the isosurface on output 0 and the lower and upper
    /// box-side caps on outputs 1 and 2.
    /// </summary>
    public class IsoSurfaceScalarFieldComponent1 : GH_Component
    {
        // Component Configuration.  
        private GH_Document GrasshopperDocument;
        private IGH_Component Component;
        public IsoSurfaceScalarFieldComponent1()
          : base("Isosurface Scalar Field", "IsoMeshSF", "Computes a high-performance isosurface mesh from a 3D scalar field.", "Nautilus", "Mesh")
        { }

        /// <summary>            
        /// Sets the exposure of the component in the toolbar.            
        /// </summary>            
        public override GH_Exposure Exposure => GH_Exposure.quinary;


        /// <summary>            
        /// Registers all the input parameters for this component.            
        /// </summary>            
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBoxParameter("Box", "B", "Bounding Box defining the scalar grid space", GH_ParamAccess.item);
            // Read as IGH_Goo so any of the four listed forms can arrive; the conversion happens
            // in SolveInstance.
            pManager.AddGenericParameter("ScalarField", "SF", "Scalar Field as \n1: Delegate Func<Point3d, double> scalarField\n2: Function as text with x, y and z variable\n3) A number\n4: A mesh with UV coordinates, just U will be used as a weight", GH_ParamAccess.item);
            // Values below 2 on any of the three resolution inputs make SolveInstance return with
            // no output.
            pManager.AddIntegerParameter("NX", "X", "Resolution in X direction", GH_ParamAccess.item, 10);
            pManager.AddIntegerParameter("NY", "Y", "Resolution in Y direction", GH_ParamAccess.item, 10);
            pManager.AddIntegerParameter("NZ", "Z", "Resolution in Z direction", GH_ParamAccess.item, 10);
            pManager.AddNumberParameter("Iso", "I", "Isosurface value threshold", GH_ParamAccess.item, 0.0);
            pManager.AddBooleanParameter("Merge", "M", "Merge identical vertices and recompute normals", GH_ParamAccess.item, false);
            pManager.AddIntegerParameter("Type", "T", "Algorithm type: 0 = Marching Cubes, 1 = Tetrahedra, 2 = Surface Nets", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Style", "S", "Style factor for Surface Nets [0.0 = Smooth, 1.0 = Voxel Blocky]", GH_ParamAccess.item, 0.0);
            pManager.AddIntegerParameter("Capping", "C", "0 : No Capping, 1 : Capping Inside, 2 : Capping Outside", GH_ParamAccess.item, 0);
        }

        /// <summary>            
        /// Registers all the output parameters for this component.            
        /// </summary>            
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Resulting Isosurface Mesh", GH_ParamAccess.item);
            pManager.AddMeshParameter("Cap Lower", "Cl", "Lower Cap (hidden), just useful for Marching Cubes and no Capping", GH_ParamAccess.item);
            pManager.AddMeshParameter("Cap Upper", "Cu", "Upper Cap (hidden), just useful for Marching Cubes and no Capping", GH_ParamAccess.item);
            
            // The two cap outputs are hidden from the viewport preview but are still computed and
            // set.
            pManager.HideParameter(1);
            pManager.HideParameter(2);
        }

        /// <summary>            
        /// This is the method that actually does the work.            
        /// </summary>            
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and             
        /// to store data in output parameters.</param>            
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Both assignments must happen before the InputTools calls below, which take them by
            // ref.
            Component = this;
            GrasshopperDocument = OnPingDocument();
            int a;
            var box = Box.Unset;
            // Without a box nothing is computed and every output stays empty.
            if (!DA.GetData(0, ref box))
            {
                return;
            }

            
            IGH_Goo scalarFieldData = null;
            DA.GetData(1, ref scalarFieldData);

            // Fallback for an empty field input: every sample equals 1.0, and the same value is
            // passed as the fallback to the converter.
            Func<Point3d, double> scalarField = (t) => { return 1.0; };
            if (scalarFieldData != null)
                scalarField = ELDEREX.GrasshopperTools.GetAgnosticScalarField(scalarFieldData, 1.0);

            int nx = 0, ny = 0, nz = 0;
            double threshold = 0.0;
            bool merge = false;
            // At least 2 samples per axis are needed because the cap box below is divided into n -
            // 1 faces, and n = 1 would give zero divisions.
            if (!DA.GetData(2, ref nx) || nx < 2) { return; }
            if (!DA.GetData(3, ref ny) || ny < 2) { return; }
            if (!DA.GetData(4, ref nz) || nz < 2) { return; }
            if (!DA.GetData(5, ref threshold)) { return; }
            if (!DA.GetData(6, ref merge)) { return; }



            int type = 0;
            a = 7;
            // When nothing feeds input 7, InputTools.List is called with three labels whose order
            // matches switch cases 0, 1 and 2 below.
            if (Component.Params.Input[a].SourceCount == 0) InputTools.List(ref Component, ref GrasshopperDocument, a, 11.0f, new List<string>() { "Marching Cubes", "Tetrahedra", "Surface Nets" });
            DA.GetData(a, ref type);


            double style = 0.0;
            a = 8;
            // Style is read for every type, but only the Surface Nets case passes it on.
            if (Component.Params.Input[a].SourceCount == 0) InputTools.SliderZeroToOne(ref Component, ref GrasshopperDocument, a, 11.0f, 0.2);
            DA.GetData(a, ref style);


            int cp = 0;
            a = 9;
            if (Component.Params.Input[a].SourceCount == 0) InputTools.List(ref Component, ref GrasshopperDocument, a, 11.0f, 
                new List<string>() { "No Capping", "Capping Lower / Inside", "Capping Higher / Outside" });
            DA.GetData(a, ref cp);

            // Maps the Capping integer: 1 gives CapLowerValues, 2 gives CapHigherValues, and any
            // other value, including out-of-range ones, leaves None.
            BoxSideCapMode bc = BoxSideCapMode.None;
            if (cp == 1) bc = BoxSideCapMode.CapLowerValues;
            else if (cp == 2) bc = BoxSideCapMode.CapHigherValues;
            Mesh isoMesh = null;
            switch (type)
            {
                
                // Marching Cubes and Tetrahedra receive the Merge flag, while Surface Nets
                // receives style instead and ignores Merge.
                case 0:
                    isoMesh = ELDEREX.IsosurfaceCalculator.ComputeIsoSurfaceMarchingCubes(scalarField, box, nx, ny, nz, threshold, merge, bc);
                    break;

                case 1:
                    isoMesh = ELDEREX.IsosurfaceCalculator.ComputeIsoSurfaceTetrahedral(scalarField, box, nx, ny, nz, threshold, merge, bc);
                    break;

                case 2:
                    isoMesh = ELDEREX.IsosurfaceCalculator.ComputeNaiveSurfaceNets(scalarField, box, nx, ny, nz, threshold, style, bc);
                    break;

                // An unknown type returns before the cap pass, so outputs 1 and 2 stay empty as
                // well.
                default:
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid algorithm type specified.");
                    return;
            }
            // A null result leaves output 0 unset, but the cap pass still runs.
            if (isoMesh != null)
                DA.SetData(0, isoMesh);


            // Cap one side with a mesh
            Mesh cap = Mesh.CreateFromBox(box, nx - 1, ny - 1, nz - 1);
            // The box mesh has nx - 1 by ny - 1 by nz - 1 divisions, so nx = 10 gives 9 faces
            // along X, and exploding at unwelded edges separates its sides.
            var meshParts = cap.ExplodeAtUnweldedEdges();

            List<Mesh> lowerCaps = new List<Mesh>();
            List<Mesh> upperCaps = new List<Mesh>();
            foreach (var meshPart in meshParts)
            {
                // Samples the field at each vertex of one side, then splits that side at the
                // single threshold value with a 0.0001 tolerance; the final true flag is passed as
                // given.
                var vs = ELDEREX.FieldTools.SampleScalarField(scalarField, meshPart);
                var capMeshes = MeshTools.MeshIsoSplitting_GeminiImproved(meshPart, vs.ToList(), new List<double> { threshold }, 0.0001, true);
                // With two pieces, index 0 is taken as the part below the threshold and index 1 as
                // the part above it.
                if (capMeshes.Length == 2)
                {
                    lowerCaps.Add(capMeshes[0]);
                    upperCaps.Add(capMeshes[1]);
                }
                // dont split line or point mesh
                if (capMeshes.Length ==1)
                {
                    foreach (var capMesh in capMeshes)
                    {
                        // Pieces with no faces or fewer than three vertices are skipped, so lines
                        // or points never reach the caps.
                        if (capMesh != null && capMesh.Vertices.Count > 2 && capMesh.Faces.Count > 0)
                        {
                            var A = scalarField(capMesh.Vertices[capMesh.Faces[0].A]);
                            var B = scalarField(capMesh.Vertices[capMesh.Faces[0].B]);
                            var C = scalarField(capMesh.Vertices[capMesh.Faces[0].C]);
                            var avg = (A + B + C) / 3.0;
                            // Example with threshold 0.5: samples 0.2, 0.4 and 0.9 average exactly
                            // 0.5, so the piece goes to the lower cap because the test is <=.
                            if (avg <= threshold)
                                lowerCaps.Add(capMesh);
                            else
                                upperCaps.Add(capMesh);
                        }
                    }
                }
            }

            // All pieces are appended into one mesh per side class, so empty lists still produce
            // empty meshes, which are output.
            Mesh lowerCap = new Mesh();
            lowerCap.Append(lowerCaps);
            Mesh upperCap = new Mesh();
            upperCap.Append(upperCaps);
            DA.SetData(1, lowerCap);
            DA.SetData(2, upperCap);
        }

        /// <summary>            
        /// Provides an Icon for every component that will be visible in the User Interface.            
        /// Icons need to be 24x24 pixels.  You can add image files to your project resources           
        /// and access them like this:           
        /// return Resources.IconForThisComponent;           
        /// </summary>            
        protected override System.Drawing.Bitmap Icon => Nautilus.Properties.Resources.NewComponent;

        /// <summary>            
        /// Each component must have a unique Guid to identify it.             
        /// It is vital this Guid doesn't change otherwise old ghx files             
        /// that use the old ID will partially fail during loading.             
        /// </summary>            
        public override Guid ComponentGuid => new Guid("4CC119E1-4C14-4429-BEB2-7023A05D78E3");
    }
}
