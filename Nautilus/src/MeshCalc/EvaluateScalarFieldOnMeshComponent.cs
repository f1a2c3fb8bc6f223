/*
 * Reads a mesh, a scalar field input and an optional gradient, evaluates the field at every mesh
 * vertex, and outputs a colored copy of the mesh with the per-vertex values.
 * GrasshopperTools.GetAgnosticScalarField turns the field input into a Func<Point3d, double>. The
 * gradient comes straight from a connected gradient control, or else by casting the wired value.
 * The vertex values are computed in parallel and passed with the gradient to
 * MeshTools.ColorMeshListGradientAutoScale.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Gradient;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using ELDEREX;
using Rhino.Geometry;
using System;
using System.Threading.Tasks;

namespace Nautilus.MeshCalc
{
    public class EvaluateScalarFieldOnMeshComponent : GH_Component
    {
        /// <summary>
        /// Both fields are reassigned during each solve; the document is needed to look up the
        /// gradient source by its instance id.
        /// </summary>
        GH_Document GrasshopperDocument; IGH_Component Component;

        public EvaluateScalarFieldOnMeshComponent()
            : base("Scalar Field On Mesh", "SFonMesh",
                "Evaluates an agnostic Scalar Field delegate (Func<Point3d, double>) on a mesh and colors its vertices.",
                "Nautilus", "MeshCalc")
        { }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Input mesh to evaluate", GH_ParamAccess.item);
            pManager.AddGenericParameter("Scalar Field", "SF", "Scalar Field as \n1: Delegate Func<Point3d, double> scalarField\n2: Function as text with x, y and z variable\n3) A number\n4: A mesh with UV coordinates, just U will be used as a weight", GH_ParamAccess.item);
            pManager.AddGenericParameter("Gradient", "Gr", "Optional gradient for vertex coloring", GH_ParamAccess.item);
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Colored Mesh", GH_ParamAccess.item);
            pManager.AddNumberParameter("Weights", "Wv", "Scalar weights per mesh vertex", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Input
            Mesh mesh = null;
            if (!DA.GetData(0, ref mesh) || mesh == null)
                return;

            // Scalar field
            IGH_Goo scalarFieldGoo = null;
            DA.GetData(1, ref scalarFieldGoo);
            // Constant field used when no field value arrives, so every vertex weight becomes 1.
            Func<Point3d, double> scalarField = t => 1;
            if (scalarFieldGoo != null)
                scalarField = GrasshopperTools.GetAgnosticScalarField(scalarFieldGoo, 1);

            // Gradient
            GH_Gradient gradient = GH_Gradient.GreyScale();
            Component = this;
            GrasshopperDocument = OnPingDocument();
            int inputGradient = 2;
            // There are three gradient outcomes. With nothing wired, grey scale stays. A gradient
            // control object supplies its own gradient. Any other source is cast from its data,
            // falling back to EarthlyBrown when the cast fails; if that data cannot be read at
            // all, the solve ends with no output.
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
                    if (!wrapper.CastTo(ref gradient)) gradient = GH_Gradient.EarthlyBrown();
                }
            }

            // Output
            int verticesNumber = mesh.Vertices.Count;
            var weights = new double[verticesNumber];

            // Thread safe evaluation on each vertex
            Point3d[] points = mesh.Vertices.ToPoint3dArray();
            // Each iteration writes only its own slot of weights, so no locking is needed, but the
            // scalar field delegate must tolerate concurrent calls.
            Parallel.For(0, verticesNumber, i => weights[i] = scalarField(points[i]));

            // Coloring works on a duplicate, so the incoming mesh object is never passed to the
            // coloring call.
            Mesh coloredMesh = mesh.DuplicateMesh();
            coloredMesh = MeshTools.ColorMeshListGradientAutoScale(coloredMesh, weights, gradient);

            DA.SetData(0, coloredMesh);
            DA.SetDataList(1, weights);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.EvaluateScalarFieldOnMesh;

        public override Guid ComponentGuid => new Guid("F4A9838D-EDD9-44AE-95E7-78DD866A4FC9");
    }
}
