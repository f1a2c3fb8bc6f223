/*
 * Grasshopper component that builds a draft heightfield mesh from solid objects. SolveInstance
 * converts each input object to a mesh, merges the results and validates the draft angle and cell
 * size. It attaches preset list controls to the three option inputs when they are unconnected and
 * maps their integers to DraftMode, SamplingMethod and PropagationMethod.
 * HeightfieldDraftGenerator.CreateDraftHeightfieldMesh does the computation, and its result passes
 * through SingletonLicence.ApplyLicenceToMesh before output. The licence level also decides
 * whether the component is shown at all.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;

using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;

using ELDEREX;

namespace Nautilus.Make
{
    public class DraftHeightfieldComponent : GH_Component
    {
        /// <summary>
        /// Set at the start of each solve and passed by ref to InputTools when a preset list is
        /// attached to an unconnected option input.
        /// </summary>
        GH_Document GrasshopperDocument;
        IGH_Component Component;

        public DraftHeightfieldComponent()
          : base("Draft Heightfield", "DraftGrid",
            "Creates a draft angle mesh using a 2D Heightfield conical propagation algorithm.",
            "Nautilus", "Make")
        {
        }

        /// <summary>
        /// Below licence level 1 the component is hidden; SolveInstance checks the same threshold.
        /// </summary>
        public override GH_Exposure Exposure => SingletonLicence.Instance.GetLicenceLevel() < 1 ? GH_Exposure.hidden : GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Objects", "Objects", "Solid Objects that will be placed in the mold (Brep, Mesh)", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Plane", "Plane", "Base plane defining the demolding direction (Plane.ZAxis)", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddNumberParameter("Draft Angle Degree", "DraftDegs", "Draft angle in degrees [0.01, 88.9]", GH_ParamAccess.item, 5.0);
            pManager.AddNumberParameter("Grid Cell Size", "CellSize", "Spatial resolution of the grid (in document units)", GH_ParamAccess.item, 1.0);
            pManager.AddIntegerParameter("Draft Mode", "Mode", "0 = Upper Draft (Mold cavity), 1 = Lower Draft (Core)", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("Sampling Method", "Sampling", "0 = Face Interpolation (Accurate), 1 = Vertex Only (Fast)", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("Propagation Method", "Propagation", "0 = Standard (8-Dir), 1 = Circular (16-Dir), 2 = Exact Euclidean", GH_ParamAccess.item, 0);

            // Mode, sampling and propagation may stay unconnected; their registered defaults are
            // then used, and preset lists are attached during the solve.
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Draft Mesh", "Mesh", "Generated draft heightfield mesh", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // A low licence only raises an error message; the solve continues, and the output
            // later passes through ApplyLicenceToMesh.
            if (SingletonLicence.Instance.GetLicenceLevel() < 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Licence < 1 => Component will output partial results");
            }

            Component = this;
            GrasshopperDocument = OnPingDocument();

            // ==========================================
            // 1. INPUT EXTRACTION & GEOMETRY PREPARATION
            // ==========================================
            List<IGH_GeometricGoo> objectsIn = new List<IGH_GeometricGoo>();
            List<Mesh> validMeshes = new List<Mesh>();
            if (!DA.GetDataList(0, objectsIn)) return;

            // Objects that GH_Convert cannot turn into a mesh are skipped without a message; e.g.
            // three inputs with one failed conversion yield two meshes.
            for (int i = 0; i < objectsIn.Count; i++)
            {
                Mesh m = null;
                if (GH_Convert.ToMesh(objectsIn[i], ref m, GH_Conversion.Both))
                {
                    validMeshes.Add(m);
                }
            }

            if (validMeshes.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No valid Brep or Mesh objects could be processed.");
                return;
            }

            // All converted meshes are appended into one mesh, so the generator receives a single
            // combined input.
            Mesh targetMesh = new Mesh();
            targetMesh.Append(validMeshes);

            Plane pullDirection = Plane.WorldXY;
            DA.GetData(1, ref pullDirection);

            double draftAngleDegrees = 5.0;
            DA.GetData(2, ref draftAngleDegrees);

            // An out-of-range angle only warns and is still passed to the generator unchanged.
            if (draftAngleDegrees < 0.01 || draftAngleDegrees > 88.9)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Draft angle degree should be strictly within [0.01, 88.9] degrees.");
            }

            double cellSize = 1.0;
            DA.GetData(3, ref cellSize);
            // A zero or negative cell size stops the solve before any controls are attached or any
            // mesh is generated.
            if (cellSize <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Grid Cell Size must be strictly greater than 0.");
                return;
            }

            // ==========================================
            // 2. DRAFT OPTIONS PRE-SETS & UI SETTINGS
            // ==========================================
            int pIndex = 4;
            // With no source, InputTools.List is called with labels listed in the order of the
            // integer values the input describes.
            if (Component.Params.Input[pIndex].SourceCount == 0)
            {
                InputTools.List(ref Component, ref GrasshopperDocument, pIndex, 0, new List<string> { "Upper Draft (Mold Cavity)", "Lower Draft (Core)" });
            }

            int modeInput = 0;
            DA.GetData(pIndex, ref modeInput);
            // Only 1 selects LowerDraft; 0 and any other integer give UpperDraft.
            DraftMode currentMode = modeInput == 1 ? DraftMode.LowerDraft : DraftMode.UpperDraft;

            pIndex = 5;
            if (Component.Params.Input[pIndex].SourceCount == 0)
            {
                InputTools.List(ref Component, ref GrasshopperDocument, pIndex, 0, new List<string> { "Face Interpolation (Accurate)", "Vertex Only (Fast)" });
            }

            int samplingInput = 0;
            DA.GetData(pIndex, ref samplingInput);
            // Same rule as the mode: only 1 selects VertexOnly, and every other value gives
            // FaceInterpolation.
            SamplingMethod currentSampling = samplingInput == 1 ? SamplingMethod.VertexOnly : SamplingMethod.FaceInterpolation;

            pIndex = 6;
            if (Component.Params.Input[pIndex].SourceCount == 0)
            {
                InputTools.List(ref Component, ref GrasshopperDocument, pIndex, 0, new List<string> { "Standard (8-Dir)", "Circular (16-Dir)", "Exact Euclidean" });
            }

            int propInput = 0;
            DA.GetData(pIndex, ref propInput);
            // Unlike the two options above, the integer is cast directly to PropagationMethod
            // instead of being mapped by comparison.
            PropagationMethod currentPropagation = (PropagationMethod)propInput;

            // ==========================================
            // 3. EXECUTE DRAFT ALGORITHM
            // ==========================================
            Mesh outputMesh = HeightfieldDraftGenerator.CreateDraftHeightfieldMesh(
                targetMesh,
                pullDirection,
                draftAngleDegrees,
                cellSize,
                currentMode,
                currentSampling,
                currentPropagation
            );

            // A null result leaves the output empty; otherwise the mesh goes through
            // ApplyLicenceToMesh with level 1 before it is set.
            if (outputMesh != null)
            {
                Mesh licencedMesh = SingletonLicence.Instance.ApplyLicenceToMesh(outputMesh,1);
                DA.SetData(0, licencedMesh);
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.drape2;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("B5E91C74-32D9-4B52-8711-A8F53A042B02"); }
        }
    }
}
