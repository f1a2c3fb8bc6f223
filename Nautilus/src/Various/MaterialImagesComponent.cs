/*
 * Grasshopper component that builds a Rhino render material from a diffuse colour, a reflectivity,
 * a glossiness value and up to four optional texture files. Colour and numbers come from wired
 * sources or from controls that InputTools attaches to unconnected inputs, and both numbers are
 * clamped to [0, 1]. A Rhino.DocObjects.Material is filled with these values plus fixed colour and
 * transparency settings. Each texture path that names an existing file is attached to its slot.
 * The result is converted with RenderMaterial.CreateBasicMaterial against the active Rhino
 * document and returned as a GH_Material.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using ELDEREX;
using Rhino;
using Rhino.DocObjects;
using Rhino.Render;
using System;
using System.Drawing;
using System.IO;

namespace Nautilus.Various
{
    public class MaterialImagesComponent : GH_Component
    {
        /// <summary>
        /// Set at the start of each solve and passed by reference to InputTools whenever an input
        /// control is attached.
        /// </summary>
        private GH_Document GrasshopperDocument;
        private IGH_Component Component;
        public MaterialImagesComponent() : base("Material Textures", "MaterialTextures", "Simple material with one color, reflection, smoothness and if provided texture for the diffuse, bump, opacity and emap", "Nautilus", "Various") { }
        public override GH_Exposure Exposure => GH_Exposure.senary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddColourParameter("D", "DiffuseColor", "Double values", GH_ParamAccess.item, Color.Red);
            pManager.AddNumberParameter("R", "Reflection", "[0 1]", GH_ParamAccess.item, 0.5);
            pManager.AddNumberParameter("S", "Smoothness", "[0 1]", GH_ParamAccess.item, 0.3);
            pManager.AddTextParameter("Diffuse Path", "fD", "File name for Diffuse texture", GH_ParamAccess.item);
            // The four texture path inputs are optional, so a solve without them still produces a
            // material.
            pManager[3].Optional = true;
            pManager.AddTextParameter("Bump Path", "fB", "File name for Bump texture", GH_ParamAccess.item);
            pManager[4].Optional = true;
            pManager.AddTextParameter("Opacity Path", "fO", "File name for Opacity texture", GH_ParamAccess.item);
            pManager[5].Optional = true;
            pManager.AddTextParameter("Emap Path", "fE", "File name for Emap texture", GH_ParamAccess.item);
            pManager[6].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Material", "M", "Material", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Width value handed to InputTools for the swatch and for both sliders.
            float slider_Width = 11;
            Component = this;
            GrasshopperDocument = OnPingDocument();

            System.Drawing.Color diffuseColor = Color.Red;
            if (Component.Params.Input[0].SourceCount == 0)
                InputTools.Swatch(ref Component, ref GrasshopperDocument, 0, slider_Width, diffuseColor);
            DA.GetData(0, ref diffuseColor);

            double reflectivity = 0.5;
            if (Component.Params.Input[1].SourceCount == 0)
                InputTools.Slider(ref Component, ref GrasshopperDocument, 1, slider_Width, 0, 1, 1, reflectivity);
            DA.GetData(1, ref reflectivity);
            // Clamps to [0, 1] whatever the source, so 1.4 becomes 1 and -0.2 becomes 0.
            reflectivity = Math.Min(Math.Max(reflectivity, 0), 1);
            
            double reflectionGreenscale = 0.3;
            if (Component.Params.Input[2].SourceCount == 0)
                InputTools.Slider(ref Component, ref GrasshopperDocument, 2, slider_Width, 0, 1, 1, reflectionGreenscale);
            DA.GetData(2, ref reflectionGreenscale);
            // This value ends up as ReflectionGlossiness, the material's smoothness, and is
            // clamped the same way.
            reflectionGreenscale = Math.Min(Math.Max(reflectionGreenscale, 0), 1);

            string diffusePath = String.Empty;
            // An optional input left unconnected keeps its initial value, which then fails the
            // File.Exists checks further down.
            DA.GetData(3, ref diffusePath);

            string bumpPath = string.Empty;
            DA.GetData(4, ref bumpPath);

            string opacityPath = string.Empty;
            DA.GetData(5, ref opacityPath);

            string emapPath = string.Empty;
            DA.GetData(6, ref emapPath);

            System.Drawing.Color reflectionColor = Color.White;
            System.Drawing.Color ambientColor = Color.White;
            System.Drawing.Color emissionColor = Color.Black;
            System.Drawing.Color specularColor = Color.Black;
            System.Drawing.Color transparentColor = Color.Black;
            // These fixed settings give every material from this component white reflection and
            // ambient colours, black emission, and zero transparency.
            double transparency = 0.0;

            Rhino.DocObjects.Material myMaterial = new Rhino.DocObjects.Material();
            myMaterial.DiffuseColor = diffuseColor;
            myMaterial.ReflectionColor = reflectionColor;
            myMaterial.Reflectivity = reflectivity;
            myMaterial.SpecularColor = specularColor;
            myMaterial.AmbientColor = ambientColor;
            myMaterial.EmissionColor = emissionColor;
            myMaterial.ReflectionGlossiness = reflectionGreenscale;
            myMaterial.TransparentColor = transparentColor;
            myMaterial.Transparency = transparency;
            myMaterial.FresnelReflections = true;

            // A texture is only attached when its path names an existing file. Any other path
            // leaves that slot empty without raising an error.
            if (File.Exists(diffusePath))
            {
                Rhino.DocObjects.Texture diffuseTexture = new Rhino.DocObjects.Texture
                {
                    FileName = diffusePath
                };
                // The diffuse image goes into the Bitmap texture slot.
                myMaterial.SetTexture(diffuseTexture, Rhino.DocObjects.TextureType.Bitmap);
            }

            if (File.Exists(bumpPath))
            {
                Rhino.DocObjects.Texture bumpTexture = new Rhino.DocObjects.Texture
                {
                    FileName = bumpPath
                };
                myMaterial.SetTexture(bumpTexture, Rhino.DocObjects.TextureType.Bump);
            }

            if (File.Exists(opacityPath))
            {
                Rhino.DocObjects.Texture bumpTexture = new Rhino.DocObjects.Texture
                {
                    FileName = opacityPath
                };
                // The opacity file goes into the Opacity slot.
                myMaterial.SetTexture(bumpTexture, Rhino.DocObjects.TextureType.Opacity);
            }

            if (File.Exists(emapPath))
            {
                Rhino.DocObjects.Texture emapTexture = new Rhino.DocObjects.Texture
                {
                    FileName = emapPath
                };
                myMaterial.SetTexture(emapTexture, Rhino.DocObjects.TextureType.Emap);
            }

            // CreateBasicMaterial converts the filled Material into a RenderMaterial tied to
            // RhinoDoc.ActiveDoc, which GH_Material then wraps for the output.
            RenderMaterial ResultMaterial = RenderMaterial.CreateBasicMaterial(myMaterial, RhinoDoc.ActiveDoc);
            DA.SetData(0, new GH_Material(ResultMaterial));
        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.MaterialTexturesComponent;
        public override Guid ComponentGuid => new Guid("2C0443C9-FD7D-46FB-91BD-179A1B48DAE1");
    }
}
