/*
 * Builds a Rhino render material from thirteen inputs covering colours, reflection, transparency
 * and refraction, and outputs it wrapped as a Grasshopper material. On each solve, every unwired
 * input first gets a colour swatch or number slider attached through InputTools, then its value is
 * read. The reflection, glossiness, transparency and refraction numbers are clamped, while colours
 * pass through unchanged. All values are copied into a Rhino.DocObjects.Material, which is
 * converted to a basic RenderMaterial and sent to the single output. The two fields hold the
 * component and its document so they can be handed by reference to the InputTools helpers.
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
    public class MaterialComplexComponent : GH_Component
    {
        /// <summary>
        /// Reassigned from OnPingDocument at the start of every solve, so it always refers to the
        /// document the component is in at that moment before being passed by ref to InputTools.
        /// </summary>
        private GH_Document GrasshopperDocument;
        /// <summary>
        /// Set to this on each solve; a field is needed because C# does not allow this to be passed
        /// as a ref argument, and the InputTools helpers take the component by ref.
        /// </summary>
        private IGH_Component Component;
        /// <summary>
        /// Builds a render material that exposes most of the basic Rhino material colour and optics
        /// settings, each with its own input.
        /// </summary>
        public MaterialComplexComponent() : base("Material Options", "Material", "Material with more options", "Nautilus", "Various") {  }
        public override GH_Exposure Exposure => GH_Exposure.senary;

        /// <summary>
        /// SolveInstance reads these inputs by position 0 to 12, so inserting, removing or
        /// reordering one here shifts every index used there and pairs values with the wrong
        /// material property.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddColourParameter("Diffuse Color", "DiffuseColor", "Color", GH_ParamAccess.item, Color.Red);
            pManager.AddColourParameter("Reflection Color", "ReflectionColor", "Color", GH_ParamAccess.item, Color.Red);
            // Clamped to [0, 1] in SolveInstance, matching the range given in the description.
            pManager.AddNumberParameter("Reflectivity", "Reflectivity", "[0 1]", GH_ParamAccess.item, 0.8);
            pManager.AddNumberParameter("Smoothness", "Smoothness", "[0 1]", GH_ParamAccess.item, 0.2);

            pManager.AddColourParameter("Specular Color", "SpecularColor", "Color", GH_ParamAccess.item, Color.Red);
            pManager.AddColourParameter("Ambient Color", "AmbientColor", "Color", GH_ParamAccess.item, Color.Red);
            pManager.AddColourParameter("Emission Color", "EmissionColor", "Color", GH_ParamAccess.item, Color.Red);
            pManager.AddNumberParameter("Reflection Glossiness", "ReflectionGlossiness", "[0 1]", GH_ParamAccess.item, 0.3);
            pManager.AddColourParameter("Transparent Color", "TransparentColor", "Color", GH_ParamAccess.item, Color.Red);
            pManager.AddNumberParameter("Transparency", "Transparency", "[0 1]", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("Refraction Glossiness", "RefractionGlossiness", "[0 1]", GH_ParamAccess.item, 0.0);
            // SolveInstance clamps this to [1, 3] and gives its slider that range, so a wired
            // value of 0.7 is read as 1 even though the description allows values down to 0.5.
            pManager.AddNumberParameter("Index Of Refraction", "IndexOfRefraction", "[0.5 3]", GH_ParamAccess.item, 1.0);
            // Clamped to [1, 3] in SolveInstance, so a wired 4 is read as 3.
            pManager.AddNumberParameter("Fresnel Index Of Refraction", "FresnelIndexOfRefraction", "[1 3]", GH_ParamAccess.item, 1.56);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // A single item output; the generic parameter carries the GH_Material built at the end
            // of the solve.
            pManager.AddGenericParameter("Material", "M", "Material", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // One shared width is passed to every swatch and slider created below, so all
            // generated widgets line up at the same size.
            float slider_Width = 77;
            Component = this;
            GrasshopperDocument = OnPingDocument();

            // These defaults differ from the registered defaults (Color.Red on every colour input,
            // 0.3 glossiness), so a new swatch or slider starts from the local value, not the
            // registered one.
            System.Drawing.Color diffuseColor = Color.Red;
            // The pattern repeats for every input: a swatch or slider is created only when the
            // input is unwired, and that value is then read. The local initial value is both the
            // widget's start value and the fallback when GetData gets nothing.
            if (Component.Params.Input[0].SourceCount == 0)
                InputTools.Swatch(ref Component, ref GrasshopperDocument, 0, slider_Width, diffuseColor);
            DA.GetData(0, ref diffuseColor);

            System.Drawing.Color reflectionColor = Color.White;
            if (Component.Params.Input[1].SourceCount == 0)
                InputTools.Swatch(ref Component, ref GrasshopperDocument, 1, slider_Width, reflectionColor);
            DA.GetData(1, ref reflectionColor);

            double reflectivity = 0.8;
            if (Component.Params.Input[2].SourceCount == 0)
                InputTools.Slider(ref Component, ref GrasshopperDocument, 2, slider_Width, 0, 1, 1, reflectivity);
            DA.GetData(2, ref reflectivity);
            // Every fraction is clamped to [0, 1] after reading, so wired values outside the
            // slider range are brought in; for example, 1.4 becomes 1.
            reflectivity = Math.Min(Math.Max(reflectivity, 0), 1);

            // This value is read from the Smoothness input and sets the material's shine below.
            double reflectionGreenscale = 0.2;
            if (Component.Params.Input[3].SourceCount == 0)
                InputTools.Slider(ref Component, ref GrasshopperDocument, 3, slider_Width, 0, 1, 1, reflectionGreenscale);
            DA.GetData(3, ref reflectionGreenscale);
            // After clamping, Shine below ranges from 0 to Material.MaxShine; a Smoothness of 0.5
            // gives exactly half of MaxShine, and a wired 1.4 gives the full MaxShine.
            reflectionGreenscale = Math.Min(Math.Max(reflectionGreenscale, 0), 1);

            System.Drawing.Color specularColor = Color.White;
            if (Component.Params.Input[4].SourceCount == 0)
                InputTools.Swatch(ref Component, ref GrasshopperDocument, 4, slider_Width, specularColor);
            DA.GetData(4, ref specularColor);

            System.Drawing.Color ambientColor = Color.White;
            if (Component.Params.Input[5].SourceCount == 0)
                InputTools.Swatch(ref Component, ref GrasshopperDocument, 5, slider_Width, ambientColor);
            DA.GetData(5, ref ambientColor);

            // Emission starts at black, so the material adds no emitted light unless a colour is
            // wired or picked.
            System.Drawing.Color emissionColor = Color.Black;
            if (Component.Params.Input[6].SourceCount == 0)
                InputTools.Swatch(ref Component, ref GrasshopperDocument, 6, slider_Width, emissionColor);
            DA.GetData(6, ref emissionColor);

            double reflectionGlossiness = 0.5;
            if (Component.Params.Input[7].SourceCount == 0)
                InputTools.Slider(ref Component, ref GrasshopperDocument, 7, slider_Width, 0, 1, 1, reflectionGlossiness);
            DA.GetData(7, ref reflectionGlossiness);
            reflectionGlossiness = Math.Min(Math.Max(reflectionGlossiness, 0), 1);

            System.Drawing.Color transparentColor = Color.Black;
            if (Component.Params.Input[8].SourceCount == 0)
                InputTools.Swatch(ref Component, ref GrasshopperDocument, 8, slider_Width, transparentColor);
            DA.GetData(8, ref transparentColor);

            // Starts at 0, so a freshly created material is opaque until the slider or a wired
            // value raises it.
            double transparent = 0.0;
            if (Component.Params.Input[9].SourceCount == 0)
                InputTools.Slider(ref Component, ref GrasshopperDocument, 9, slider_Width, 0, 1, 1, transparent);
            DA.GetData(9, ref transparent);
            // A wired -0.2 becomes 0 and 1.3 becomes 1, keeping Transparency within the [0, 1]
            // fraction range.
            transparent = Math.Min(Math.Max(transparent, 0), 1);

            double refractionGlossiness = 0.0;
            if (Component.Params.Input[10].SourceCount == 0)
                InputTools.Slider(ref Component, ref GrasshopperDocument, 10, slider_Width, 0, 1, 1, refractionGlossiness);
            DA.GetData(10, ref refractionGlossiness);
            refractionGlossiness = Math.Min(Math.Max(refractionGlossiness, 0), 1);

            // Starts at 1 on a slider that runs from 1 to 3, which is also the clamp range applied
            // after reading.
            double indexOfRefraction = 1;
            if (Component.Params.Input[11].SourceCount == 0)
                InputTools.Slider(ref Component, ref GrasshopperDocument, 11, slider_Width, 1, 3, 2, indexOfRefraction);
            DA.GetData(11, ref indexOfRefraction);
            // For example, a wired 0.7 becomes 1 and 4.2 becomes 3.
            indexOfRefraction = Math.Min(Math.Max(indexOfRefraction, 1), 3);
            
            double fresnelIndexOfRefraction = 1.56;
            if (Component.Params.Input[12].SourceCount == 0)
                InputTools.Slider(ref Component, ref GrasshopperDocument, 12, slider_Width, 1, 3, 2, fresnelIndexOfRefraction);
            DA.GetData(12, ref fresnelIndexOfRefraction);
            // The same [1, 3] clamp as the refraction index above, so a wired 5 is read as 3.
            fresnelIndexOfRefraction = Math.Min(Math.Max(fresnelIndexOfRefraction, 1), 3);

            // Alpha transparency and lighting are fixed off and on here, and Fresnel reflections
            // are always on, whatever the inputs are.
            Rhino.DocObjects.Material myMaterial = new Rhino.DocObjects.Material
            {
                DiffuseColor = diffuseColor,
                ReflectionColor = reflectionColor,
                Reflectivity = reflectivity,
                Shine = reflectionGreenscale * Rhino.DocObjects.Material.MaxShine,

                SpecularColor = specularColor,
                AmbientColor = ambientColor,
                EmissionColor = emissionColor,
                ReflectionGlossiness = reflectionGlossiness,
                TransparentColor = transparentColor,
                Transparency = transparent,
                RefractionGlossiness = refractionGlossiness,
                IndexOfRefraction = indexOfRefraction,
                FresnelIndexOfRefraction = fresnelIndexOfRefraction,
                AlphaTransparency = false,
                FresnelReflections = true,
                DisableLighting = false
            };
            // The basic material is built against RhinoDoc.ActiveDoc, not against the document
            // that owns this component.
            RenderMaterial ResultMaterial = RenderMaterial.CreateBasicMaterial(myMaterial, RhinoDoc.ActiveDoc);
            
            // A new RenderMaterial is created on every solve, and the output always holds exactly
            // one material built from the current inputs.
            DA.SetData(0, new GH_Material(ResultMaterial));
        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.MaterialComplexComponent;
        /// <summary>
        /// Grasshopper uses this fixed identifier to match saved definitions to this component, so
        /// it must stay unchanged for existing files to keep loading it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("45E81BCC-FE82-44C8-AECB-4EDB3CFB2AAA");  
    }
}
