// Stand-in for the host's display, render and material types (Rhino.Display, Rhino.Render) that Rhino3dm lacks.
// Drawing does nothing here: there is no viewport.
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.Display
{
    public class DisplayMaterial
    {
        public DisplayMaterial(Color diffuse) { Diffuse = diffuse; }
        public Color Diffuse { get; set; }
    }

    public class DisplayPipeline
    {
        public void DrawMeshShaded(Mesh mesh, DisplayMaterial material) { }
    }
}

namespace Rhino.Render
{
    public class RenderMaterial
    {
        public Rhino.DocObjects.Material SimulatedMaterial { get; private set; }
        public static RenderMaterial CreateBasicMaterial(Rhino.DocObjects.Material material, RhinoDoc doc)
        {
            return new RenderMaterial { SimulatedMaterial = material == null ? new Rhino.DocObjects.Material() : new Rhino.DocObjects.Material(material) };
        }
    }
}
