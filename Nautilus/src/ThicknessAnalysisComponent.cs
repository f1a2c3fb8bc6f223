using Grasshopper.GUI.Gradient;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using ELDEREX;
using Nautilus.Properties;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.DocObjects;
namespace Nautilus
{
    /// <summary>
    /// Measures wall thickness per vertex, either through RhinoCommon ComputeThickness or through a
    /// single-ray method, and colours the mesh with a gradient.
    /// </summary>
    public class ThicknessAnalysisComponent : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the ThicknessAnalysisComponent class.
        /// </summary>
        public ThicknessAnalysisComponent() : base(
          "Thickness Analysis",
          "Thickness",
          "Thickness analysis of a mesh, it uses Rhinocommon tool, a simple ray tracing",
          "Nautilus", "MeshCalc"
          )
        { }
        /// <summary>
        /// Filled on every solve so the InputTools helpers can add a value list to the document
        /// when the Type input is unconnected.
        /// </summary>
        GH_Document GrasshopperDocument;
        IGH_Component Component;

        public override GH_Exposure Exposure => GH_Exposure.secondary;


        /// <summary>
        /// Index returned on registration, used later to locate the Gradient input and its source.
        /// </summary>
        int inputGradient;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Use the pManager object to register your input parameters.
            // You can often supply default values when creating parameters.

            // Use the pManager object to register your input parameters.
            // You can often supply default values when creating parameters.
            pManager.AddMeshParameter("Mesh", "M", "Mesh, a good triangulated mesh is recommanded",GH_ParamAccess.item);
            pManager.AddIntegerParameter("Type", "T", "Type of evaluation : 0 for Rhino method and use of the 2 thicknesses, 1 for single ray tracing", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Minimum Thickness", "minTh", "Minimum Thickness", GH_ParamAccess.item,0.1);
            pManager.AddNumberParameter("Maximum Thickness", "maxTh", "Maximum Thickness", GH_ParamAccess.item,1);
            this.inputGradient = pManager.AddGenericParameter("Gradient", "Gr", "Connect a Gradient to control the output coloring, by default [Red, Yellow, Green, Cyan, Blue, White]", GH_ParamAccess.item);
            pManager[inputGradient].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {

            // Use the pManager object to register your output parameters.
            // Output parameters do not have default values, but they too must have the correct access type.
            pManager.AddMeshParameter("Colored Mesh", "Mesh ", "Colored Mesh", GH_ParamAccess.item);
            pManager.AddNumberParameter("Thicknesses", "Th_v", "Thickness per vertex", GH_ParamAccess.list);
            pManager.AddCircleParameter("Circles", "C", "Circles representing the spheres (hidden)", GH_ParamAccess.list);

            pManager.HideParameter(2);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh Mesh = null;
            if (!DA.GetData(0, ref Mesh)) return;

            BoundingBox bbox = Mesh.GetBoundingBox(false);

            // Tolerance scales with model size, e.g. a bounding box diagonal of 1000 gives 0.001,
            // so the ray method behaves alike at any unit scale.
            double ErrorMargin = bbox.Diagonal.Length/1e6;

            Component = this;
            GrasshopperDocument = OnPingDocument();
            int fromtypeListSegment = 0;
            int z = 1;
            // Input 1 has no source until a value list is placed; placing it here turns the
            // integer into a named choice.
            if (this.Component.Params.Input[z].SourceCount == 0)
            {
                InputTools.List(ref Component, ref GrasshopperDocument, z, 11f, new List<string>() { "Rhino method", "single ray tracing" });
            }
            DA.GetData(z, ref fromtypeListSegment);

            double minTh = 0.100;
            DA.GetData(2, ref minTh);

            double maxTh = 1;
            DA.GetData(3, ref maxTh);

            // Stops at 0.999 and 1.0 make only the top value come out white; case 0 stores
            // unmeasured vertices at maxTh*1.01, so these can land in that top band.
            double[] Pos = new double[] { 0.0, 0.25, 0.5, 0.75, 0.999, 1.0 };

            Color[] Colors = new Color[] { Color.Red, Color.Yellow, Color.Green, Color.Cyan, Color.Blue, Color.White };

            GH_Gradient gradient = new GH_Gradient(Pos, Colors);

            // A connected GradientControl is read directly from the document object, because
            // reading it through DA would not return its gradient.
            if (Params.Input[inputGradient].Sources.Count > 0)
            {
                // Get Guid from GradientControl
                Guid gradGuid = Params.Input[inputGradient].Sources[0].Attributes.GetTopLevel.DocObject.InstanceGuid;
                // find the object within the Grasshopper Document
                IGH_DocumentObject obj = GrasshopperDocument.FindObject(gradGuid, true);

                if (obj is GH_GradientControl gh && gh.Gradient != null)
                {
                    gradient = gh.Gradient;
                }
                else
                {
                    GH_ObjectWrapper wrapper = null;
                    if (!DA.GetData(this.inputGradient, ref wrapper)) return;

                    // When the cast fails, the default gradient is restored, since CastTo may have
                    // changed the reference.
                    if (!wrapper.CastTo(ref gradient)) gradient = new GH_Gradient(Pos, Colors);
                }
            }

            double[] Vertex_Distances = new double[Mesh.Vertices.Count];
            double[] Vertex_Distances_Color = new double[Mesh.Vertices.Count];

            Circle[] Circles = new Circle[Mesh.Vertices.Count];

            switch (fromtypeListSegment)
            {
                // Rhino method
                case 0:

                    // Vertices that get no measurement keep maxTh; the colour value is set a
                    // little above maxTh so those vertices stay apart from measured ones at the
                    // gradient's top end.
                    for (int i = 0; i < Mesh.Vertices.Count; ++i)
                    {
                        Vertex_Distances[i] = maxTh;
                        Vertex_Distances_Color[i] = maxTh * 1.01;
                    }

                    List<Mesh> MeshPresence = new List<Mesh> ();
                    MeshPresence.Add(Mesh);
                    // Thickness search is capped at maxTh, so anything thicker returns no
                    // measurement and keeps the preset value.
                    MeshThicknessMeasurement[] measurements = Mesh.ComputeThickness(MeshPresence,maxTh);

                    foreach (MeshThicknessMeasurement measurement in measurements)
                    {
                        Vertex_Distances[measurement.VertexIndex] = measurement.Thickness;
                        // The colour value is clamped to [minTh, maxTh], but output 1 keeps the
                        // raw thickness.
                        Vertex_Distances_Color[measurement.VertexIndex] = Math.Min(maxTh, Math.Max(minTh, measurement.Thickness));
                    }

                    //rebuild normal if all the vertices don't have mesh
                    if (Mesh.Normals.Count < Mesh.Vertices.Count)
                    {
                        Mesh.RebuildNormals();
                        Mesh.UnifyNormals();
                    }

                    for (int i = 0; i < Mesh.Vertices.Count; ++i)
                    {
                        Vector3d _lateralUnitVector = ELDEREX.Tools.LateralUnitVector(-Mesh.Normals[i]);

                        // The circle centre sits half a thickness inside along the reversed
                        // normal, so a circle of that diameter touches the vertex and spans the
                        // wall.
                        Plane VertexPlane = new Plane((Point3d)Mesh.Vertices[i] - (Vector3d)Mesh.Normals[i] * (Vertex_Distances_Color[i] / 2), -Mesh.Normals[i], _lateralUnitVector);

                        Circles[i] = new Circle(VertexPlane, Vertex_Distances_Color[i] / 2);

                    }
                    break;

                case 1: // ELDEREX method

                    // Circles is filled by reference, one per vertex, by the ray method.
                    Vertex_Distances = MeshAnalysis.SimpleRayTracingThickness(Mesh, ErrorMargin, out Circles);

                    // Both arrays share one reference here, so no clamping applies to the colour
                    // in this mode.
                    Vertex_Distances_Color = Vertex_Distances;

                    break;
            }

            // The colour range auto-scales to the values given, so the minTh/maxTh clamp sets the
            // colour span only in case 0.
            DA.SetData(0, MeshTools.ColorMeshListGradientAutoScale(Mesh,Vertex_Distances_Color.ToList(),gradient));


            DA.SetDataList(1, Vertex_Distances);
            DA.SetDataList(2, Circles);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                //You can add image files to your project resources and access them like this:
                return Nautilus.Properties.Resources.thicknessAnalysisComponent;
            }
        }


        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("4C0B35CB-47AE-493B-8385-7BBCDE0ED31A"); }
        }

    }
}
