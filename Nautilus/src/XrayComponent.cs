/*
 * Builds an X-ray thickness map on a screen mesh by casting parallel lines through every screen
 * vertex, all along one view direction. For each input object that converts to a mesh, a thickness
 * is measured from where each line crosses it. Per-vertex thicknesses are summed over all meshes,
 * coloured onto the screen through a gradient and returned as a list. The view direction is the
 * input vector, or the screen's first face normal when none is given. The Measure code 0 to 4
 * picks the ELDEREX.MeshAnalysis function used per hit list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Grasshopper.GUI.Gradient;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Nautilus.Properties;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;


namespace Nautilus
{
    /// <summary>
    /// X Ray tools, using vectors to calculate intersections
    /// </summary>
    public class XrayComponent : GH_Component
    {
        /// <summary>
        /// Set at the start of each solve because InputTools.List takes both by reference.
        /// </summary>
        GH_Document GrasshopperDocument;
        IGH_Component Component;

        public XrayComponent()
          : base("X-Ray", "X-Ray",
              "X-Ray objects and calculate distance inside each object, if multiple objects distances are summed",
              "Nautilus", "ImageColors")
        { }


        public override GH_Exposure Exposure
        {
            get
            {
                // Below licence level 1 the component is hidden. If it is placed anyway,
                // SolveInstance posts an error and carries on.
                if (ELDEREX.SingletonLicence.Instance.GetLicenceLevel() < 1)
                    return GH_Exposure.hidden;
                return GH_Exposure.primary;
            }
        }

        /// <summary>
        /// Index of the Gradient input, kept so SolveInstance can check what is wired into it.
        /// </summary>
        int inputGradient;


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {

            pManager.AddGeometryParameter("Objects", "Objects", "Objects that will be used to generate the X Ray image, it is better to use just mesh as inputs because inside meshing could be long", GH_ParamAccess.list);
            pManager.AddMeshParameter("Screen", "Mscr", "Screen as Mesh, if you want an Image, it must be a Plane Mesh", GH_ParamAccess.item);
            // Defaulting to Vector3d.Unset lets SolveInstance tell an unconnected input from a
            // real vector and substitute the screen's first face normal.
            pManager.AddVectorParameter("View Direction", "V", "Direction of projection, if none provided, it will be the normal of first face", GH_ParamAccess.item, Vector3d.Unset);
            pManager.AddNumberParameter("Default Thickness", "Th", "Default thickness is mesh is not solid or considered as this", GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter("Measure", "M", "0: for true solid and if no problem with IsInside function, 1 : consider mesh as a solid: " +
                "2 measure distance between first and last points, 3 : count the number of intersections and multiply by thickness " +
                "4 : Consider the object surfacic and use the normal to estimate the thickness (max 4*thickness) ", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance", GH_ParamAccess.item, 0.1);
            inputGradient = pManager.AddGenericParameter("Gradient", "Gr", "Connect a Gradient to control the output coloring, by default GreyScale", GH_ParamAccess.item);
            // Every input after Screen is optional. View direction, thickness 1, Measure 1 and
            // tolerance 0.1 apply when they are left unconnected.
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[inputGradient].Optional = true;

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("X Ray", "Xray", "X ray image as Mesh", GH_ParamAccess.item);
            pManager.AddNumberParameter("Thicknesses", "Wv", "Object total thickness, one value for each Screen vertex", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Component = this;
            GrasshopperDocument = OnPingDocument();
            if (ELDEREX.SingletonLicence.Instance.GetLicenceLevel() < 1)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Licence < 1 => Component will output partial results");


            List<IGH_GeometricGoo> objs = new List<IGH_GeometricGoo>();
            List<Mesh> meshes = new List<Mesh>();
            if (!DA.GetDataList(0, objs))
                return;
            // obj_to_mesh holds each input's mesh index, or -1 when GH_Convert.ToMesh fails, and
            // mesh_to_obj maps back. Unconvertible inputs are skipped rather than stopping the
            // solve.
            int[] obj_to_mesh = new int[objs.Count];
            List<int> mesh_to_obj = new List<int>();
            int count = 0;
            for (int i = 0; i < objs.Count; i++)
            {
                obj_to_mesh[i] = -1;
                Mesh m = null;
                if (GH_Convert.ToMesh(objs[i], ref m, GH_Conversion.Both))
                {
                    obj_to_mesh[i] = count;
                    mesh_to_obj.Add(i);
                    meshes.Add(m);
                    count++;
                }
            }
            if (meshes == null || meshes.Count == 0)
                return;
            // The merged mesh serves only to give one bounding box around all objects for sizing
            // the rays.
            Mesh mesh = new Mesh();
            mesh.Append(meshes);
            Mesh meshScreen = null;
            if (!DA.GetData(1, ref meshScreen))
                return;

            // Only face normals matter here because every ray shares one direction. They are
            // rebuilt when absent so that FaceNormals[0] exists below.
            if (meshScreen.FaceNormals == null || meshScreen.FaceNormals.Count == 0)
                meshScreen.RebuildNormals();

            // The first face normal is kept when the read fails or when the Unset default arrives.
            // Only a connected vector replaces it.
            Vector3d viewVector = (Vector3d)meshScreen.FaceNormals[0]; 
            if (!DA.GetData(2, ref viewVector))
                viewVector = (Vector3d)meshScreen.FaceNormals[0];

            if (viewVector == Vector3d.Unset)
                viewVector = (Vector3d)meshScreen.FaceNormals[0];
            // Unitized so the ray half-length equals maxDistance. For example, a vector (0,0,5)
            // would otherwise make each line five times longer.
            viewVector.Unitize();
            double defaultThickness = 1;
            DA.GetData(3, ref defaultThickness);
            int method = 1;
            int indM = 4;
            // Measure sits at index 4 here because View Direction occupies index 2. When Measure
            // is unconnected, InputTools.List gets the five labels in the order of codes 0 to 4.
            if (Component.Params.Input[indM].SourceCount == 0)
                InputTools.List(
                          ref Component,
                          ref GrasshopperDocument,
                          indM,
                          11,
                          new List<string>
                          {
                                "True solid and if no problem with IsInside function",
                                "Consider mesh as a solid",
                                "Distance between first and last point",
                                "Count the number of intersections and multiply by thickness",
                                "Consider the object as Surfacic"
                          });
            DA.GetData(indM, ref method);
            double tolerance = 0.1;
            DA.GetData(5, ref tolerance);

            GH_Gradient gradient = GH_Gradient.GreyScale();
            // A connected GH_GradientControl is used directly. Otherwise the input is read as a
            // wrapper and cast, falling back to grey scale on a failed cast. An empty read ends
            // the solve with no output.
            if (Params.Input[inputGradient].Sources.Count > 0)
            {
                var sourceId = Params.Input[inputGradient].Sources[0].Attributes.GetTopLevel.DocObject.InstanceGuid;
                var r = GrasshopperDocument.FindObject(sourceId, true);
                var gradObj = r as GH_GradientControl;
                if (gradObj != null && gradObj.Gradient != null)
                {
                    gradient = gradObj.Gradient;
                }
                else
                {
                    GH_ObjectWrapper ob = null;
                    if (!DA.GetData(inputGradient, ref ob))
                        return;
                    if (!ob.CastTo<GH_Gradient>(ref gradient))
                        gradient = GH_Gradient.GreyScale();
                }

            }


            double[] tab_distances = new double[meshScreen.Vertices.Count];
            var bb = mesh.GetBoundingBox(true);
            var bbScreen = meshScreen.GetBoundingBox(true);
            // Half-length of each ray, enough for a line through any screen vertex to span the
            // objects' bounding box on either side. For example, centres 10 apart with diagonals 3
            // and 4 give 17 each way.
            double maxDistance = bb.Center.DistanceTo(bbScreen.Center) + bb.Diagonal.Length + bbScreen.Diagonal.Length;

            // for each mesh
            for (int i_mesh = 0; i_mesh < meshes.Count; i_mesh++)
            {
                Mesh currentMesh = meshes[i_mesh];
                bool meshIsClosed = currentMesh.IsClosed;
                // Face normals are completed before the parallel loop so the threads only read
                // them.
                if (currentMesh.FaceNormals.Count < currentMesh.Faces.Count)
                    currentMesh.FaceNormals.ComputeFaceNormals();
                // True-solid measuring needs a closed mesh, so an open mesh switches to the
                // surfacic method; the switch applies to this mesh only.
                int meshMethod = method;
                if (meshMethod == 0 && !meshIsClosed)
                    meshMethod = 4;
                // Each iteration writes only its own tab_distances[i], so threads never share a
                // slot. Sums across meshes build up one mesh at a time in the outer loop.
                Parallel.For(0, meshScreen.Vertices.Count, i =>
                {
                    Line lin = new Line(meshScreen.Vertices[i] - (viewVector * maxDistance), meshScreen.Vertices[i] + (viewVector * maxDistance));
                    int[] faceids;
                    // Hits are sorted along the line, with faceids giving the face at each hit.
                    // faceNormals is filled in the same order so the surfacic method can pair
                    // points with normals.
                    Point3d[] IPcoord = Intersection.MeshLineSorted(currentMesh, lin, out faceids);
                    Vector3d[] faceNormals = new Vector3d[faceids.Length];
                    for (int id = 0; id < faceids.Length; id++)
                        faceNormals[id] = (Vector3d)currentMesh.FaceNormals[faceids[id]];
                    // A Measure value outside 0 to 4 adds nothing, so that vertex keeps whatever
                    // earlier meshes gave it.
                    switch (meshMethod)
                    {
                        case 0: //True solid using isinside function, precautious to respect
                            tab_distances[i] += ELDEREX.MeshAnalysis.DistanceBetweenPointsTrueSolid(currentMesh, IPcoord, defaultThickness, tolerance, meshIsClosed);
                            break;
                        case 1: //consider mesh as solid
                            tab_distances[i] += ELDEREX.MeshAnalysis.DistanceBetweenPointsFalseSolid(IPcoord, defaultThickness, tolerance);
                            break;
                        case 2: //measure distance between first and last point
                            tab_distances[i] += ELDEREX.MeshAnalysis.DistanceBetweenPointsFirstLast(IPcoord, defaultThickness);
                            break;
                        case 3: //mesthod by couting the number of points along line
                            tab_distances[i] += ELDEREX.MeshAnalysis.CountIntersections(IPcoord, defaultThickness);
                            break;
                        case 4: //mesthod by analysing the normals along ray
                            // The surfacic method receives the shared view direction, so every
                            // vertex uses the same ray direction with its own face normals.
                            tab_distances[i] += ELDEREX.MeshAnalysis.ConsiderMeshAsSurfacic(IPcoord, faceNormals, viewVector, defaultThickness);
                            break;
                    }
                });
            } // end for each mesh
            // Colours come from the summed thicknesses through ColorMeshListGradientAutoScale. The
            // numbers pass through ApplyLicenceToArrayDouble before output.
            DA.SetData(0, ELDEREX.MeshTools.ColorMeshListGradientAutoScale(meshScreen, tab_distances.ToList(), gradient));
            DA.SetDataList(1, ELDEREX.SingletonLicence.Instance.ApplyLicenceToArrayDouble(tab_distances, 1));
        }

        protected override System.Drawing.Bitmap Icon => Resources.XrayComponent;
        public override Guid ComponentGuid => new Guid("EC947FD9-9A7E-4FFD-AFBD-638AEDF18F20");
    }
}
