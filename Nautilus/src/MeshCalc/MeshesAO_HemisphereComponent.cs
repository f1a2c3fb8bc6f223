/*
 * Computes per-vertex ambient occlusion for every branch of a mesh tree, treating all meshes in
 * one branch as a single occluding object, then smooths and colors each mesh separately. Each
 * branch's meshes are appended into one combined mesh.
 * MeshToolsMeasure.MeshAmbientOcclusionHemisphere returns one value per combined vertex, and those
 * values are sliced back per source mesh by vertex count. Results are kept in fields and rebuilt
 * only while the Calculate input is true, so later solves with Calculate false re-emit the last
 * results.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Gradient;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using ELDEREX;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Nautilus.MeshCalc
{
    /// <summary>
    /// Ambient Occlusion of a mesh
    /// </summary>
    public class MeshesAO_HemisphereComponent : GH_Component
    {
        /// <summary>
        /// dt_ao and dt_meshesColored hold the last computed trees between solves, and stay null
        /// until the first calculation. inputGradient is the index returned when the gradient
        /// parameter is registered.
        /// </summary>
        GH_Document GrasshopperDocument; IGH_Component Component; DataTree<double> dt_ao; DataTree<Mesh> dt_meshesColored; int inputGradient;

        public MeshesAO_HemisphereComponent()
          : base("Ambient Occlusion on meshes, HemiSphere", "AO_Hemi", "Calculate Ambient Occlusion on each vertex of a mesh, uses an hemisphere", "Nautilus", "MeshCalc")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Meshes", "Ms", "Meshes as datree, each list of meshes will be considered as a single object for ambien occlusion calculation", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("Number of rays", "N", "Number of rays", GH_ParamAccess.item, 100);
            inputGradient = pManager.AddGenericParameter("Gradient", "Gr", "Connect a Gradient to control the output coloring, by default Red Yellow Green Blue White", GH_ParamAccess.item); pManager[inputGradient].Optional = true;
            pManager.AddIntegerParameter("Smoothing", "S", "Number of smoothing iterations", GH_ParamAccess.item, 5);
            pManager.AddBooleanParameter("Calculate", "C", "If true calculation is done", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Colored Mesh", "M ", "Colored Mesh", GH_ParamAccess.tree);
            pManager.AddNumberParameter("AO", "AOv", "Ambient Occlusion per Vertex [0, 1]", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Component and the document are set first because they are passed by reference to
            // InputTools.Button further down.
            Component = this;
            GrasshopperDocument = OnPingDocument();

            GH_Structure<GH_Mesh> ghMeshes;
            if (!DA.GetDataTree(0, out ghMeshes))
                return;

            int numberOfRays = 100;
            DA.GetData(1, ref numberOfRays);

            // Default gradient used when nothing is wired or a cast fails: red at 0 through blue
            // at 0.999, with white only at exactly 1.
            double[] positions = new double[] { 0, .25, 0.5, 0.75, 0.999, 1 };
            Color[] colors = new Color[] { Color.Red, Color.Yellow, Color.Green, Color.Cyan, Color.Blue, Color.White };
            GH_Gradient gradient = new GH_Gradient(positions, colors);
            if (Params.Input[inputGradient].Sources.Count > 0)
            {
                Guid id = Params.Input[inputGradient].Sources[0].Attributes.GetTopLevel.DocObject.InstanceGuid;
                IGH_DocumentObject i = GrasshopperDocument.FindObject(id, true);

                var h = i as GH_GradientControl;
                if (h != null && h.Gradient != null)
                {
                    gradient = h.Gradient;
                }
                else
                {
                    GH_ObjectWrapper wrapper = null;
                    if (!DA.GetData(inputGradient, ref wrapper)) return;
                    if (!wrapper.CastTo(ref gradient)) gradient = new GH_Gradient(positions, colors);
                }
            }


            int smoothing = 5;
            DA.GetData(3, ref smoothing);

            bool calculate = false;
            // When nothing feeds input 4, InputTools.Button is called with this component and
            // document before Calculate is read.
            if (Params.Input[4].SourceCount == 0)
                InputTools.Button(ref Component, ref GrasshopperDocument, 4, 11f);
            DA.GetData(4, ref calculate);

            if (calculate)
            {
                dt_ao = new DataTree<double>();
                dt_meshesColored = new DataTree<Mesh>();
                DataTree<Mesh> meshesToItterate = GrasshopperTools.GH_Structure_Mesh_to_DataTree(ghMeshes);

                for (int i = 0; i < meshesToItterate.BranchCount; i++)
                {
                    var ghPath = meshesToItterate.Path(i);
                    // Records each mesh's vertex count in branch order, with 0 for null or empty
                    // meshes, so the combined AO array can be split back later.
                    List<int> numberOfVertexPerMesh = new List<int>();

                    Mesh ghMesh = new Mesh();
                    foreach (Mesh m in meshesToItterate.Branch(i))
                    {
                        if (m != null && m.Vertices.Count > 0)
                        {
                            ghMesh.Append(m);
                            numberOfVertexPerMesh.Add(m.Vertices.Count);
                        }
                        else
                            numberOfVertexPerMesh.Add(0);
                    }

                    double[] ao = MeshToolsMeasure.MeshAmbientOcclusionHemisphere(ghMesh, numberOfRays);

                    int count = 0;
                    // Slices the combined AO array with a running offset, relying on Append adding
                    // new vertices after those already present. Example: counts 4, 0, 6 give the
                    // first mesh ao[0..3], skip the second, and give the third ao[4..9].
                    for (int j = 0; j < numberOfVertexPerMesh.Count; j++)
                    {
                        if (numberOfVertexPerMesh[j] > 0)
                        {
                            double[] ao2 = new double[numberOfVertexPerMesh[j]];
                            for (int k = 0; k < numberOfVertexPerMesh[j]; k++)
                                ao2[k] = ao[count + k];
                            count += numberOfVertexPerMesh[j];

                            // All vertices are marked not naked (the bool default is false), and
                            // each slice is smoothed uniformly for the requested number of
                            // iterations.
                            List<bool> naked = Enumerable.ToList(new bool[meshesToItterate.Branch(i)[j].Vertices.Count]);
                            double[] output = MeshTools.SmoothWeightsRodolpheVaillant(meshesToItterate.Branch(i)[j], Enumerable.ToList(ao2), naked, Smoothing_type.eUNIFORM, smoothing);

                            // With several meshes in a branch, each mesh's AO gets its own
                            // sub-path; for example, branch {0} and mesh 2 give {0;2}. A single
                            // mesh keeps the branch path, and colored meshes are always added to
                            // the branch path.
                            if (numberOfVertexPerMesh.Count > 1)
                                dt_ao.AddRange(output, ghPath.AppendElement(j));
                            else
                                dt_ao.AddRange(output, ghPath);

                            dt_meshesColored.Add(MeshTools.ColorMeshListGradientNoAutoRemap(meshesToItterate.Branch(i)[j], Enumerable.ToList(output), gradient), ghPath);

                        }
                    }
                }
            }

            // No output is set until a calculation has run; after that, the stored trees are
            // re-output whether or not Calculate is true.
            if (dt_ao != null)
            {
                DA.SetDataTree(0, dt_meshesColored);
                DA.SetDataTree(1, dt_ao);
            }
        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.MeshAmbienOcclusionComponent;
        public override Guid ComponentGuid => new Guid("039F24D3-CF5C-49EF-B435-E59E00D1CF67");
    }
}
