/*
 * Grasshopper component that builds a Rhino render material from a diffuse colour, a reflectivity
 * and a glossiness value, with no textures. Unconnected inputs get a swatch or a slider from
 * InputTools, and both numbers are clamped to [0, 1]. The values fill a Rhino.DocObjects.Material
 * together with fixed colours, zero transparency and Fresnel reflections.
 * RenderMaterial.CreateBasicMaterial then turns it into the GH_Material output.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using ELDEREX;
using Rhino;
using Rhino.DocObjects;
using Rhino.Render;
using System;
using System.Drawing;

namespace Nautilus.Various
{
    public class MaterialSimpleComponent : GH_Component
    {
        /// <summary>
        /// Refreshed on every solve so that InputTools receives the current component and document.
        /// </summary>
        private GH_Document GrasshopperDocument;
        private IGH_Component Component;
        public MaterialSimpleComponent() : base("Material Simple", "Material", "Simple material with one color, reflection and smoothness", "Nautilus", "Various") { }
        public override GH_Exposure Exposure => GH_Exposure.senary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddColourParameter("Diffuse Color", "DiffuseColor", "Double values", GH_ParamAccess.item, Color.Red);
            pManager.AddNumberParameter("Reflection", "Reflection", "[0 1]", GH_ParamAccess.item, 0.5);
            pManager.AddNumberParameter("Smoothness", "Smoothness", "[0 1]", GH_ParamAccess.item, 0.3);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Material", "M", "Material", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            float slider_Width = 11;
            Component = this;
            GrasshopperDocument = OnPingDocument();

            System.Drawing.Color diffuseColor = Color.Red;
            // A swatch is attached only when input 0 has no source. GetData then reads whatever
            // value reaches the input, falling back to red.
            if (Component.Params.Input[0].SourceCount == 0)
                InputTools.Swatch(ref Component, ref GrasshopperDocument, 0, slider_Width, diffuseColor);
            DA.GetData(0, ref diffuseColor);

            double reflectivity = 0.5;
            if (Component.Params.Input[1].SourceCount == 0)
                InputTools.Slider(ref Component, ref GrasshopperDocument, 1, slider_Width, 0, 1, 1, reflectivity);
            DA.GetData(1, ref reflectivity);
            // Clamping keeps any wired number inside [0, 1], so 1.5 becomes 1, -3 becomes 0 and
            // 0.5 is unchanged.
            reflectivity = Math.Min(Math.Max(reflectivity, 0), 1);
            
            double reflectionGlossiness = 0.3;
            if (Component.Params.Input[2].SourceCount == 0)
                InputTools.Slider(ref Component, ref GrasshopperDocument, 2, slider_Width, 0, 1, 1, reflectionGlossiness);
            DA.GetData(2, ref reflectionGlossiness);
            // Used as ReflectionGlossiness below, which the input labels Smoothness.
            reflectionGlossiness = Math.Min(Math.Max(reflectionGlossiness, 0), 1);

            System.Drawing.Color reflectionColor = Color.White;
            System.Drawing.Color ambientColor = Color.White;
            System.Drawing.Color emissionColor = Color.Black;
            System.Drawing.Color specularColor = Color.Black;
            System.Drawing.Color transparentColor = Color.Black;
            // None of these are inputs, so every material from this component shares them; only
            // colour, reflectivity and glossiness vary.
            double transparency = 0.0;

            Rhino.DocObjects.Material myMaterial = new Rhino.DocObjects.Material
            {
                DiffuseColor = diffuseColor,
                ReflectionColor = reflectionColor,
                Reflectivity = reflectivity,
                SpecularColor = specularColor,
                AmbientColor = ambientColor,
                EmissionColor = emissionColor,
                ReflectionGlossiness = reflectionGlossiness,
                TransparentColor = transparentColor,
                Transparency = transparency,
                FresnelReflections = true
            };
            // The material is built against RhinoDoc.ActiveDoc, not against the Grasshopper
            // document stored in the field above.
            RenderMaterial ResultMaterial = RenderMaterial.CreateBasicMaterial(myMaterial, RhinoDoc.ActiveDoc);
            DA.SetData(0, new GH_Material(ResultMaterial));
        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.MaterialSimpleComponent;
        public override Guid ComponentGuid => new Guid("6B85C7EB-EF36-40C7-ADEA-7B8FF691DA58");
    }
}
