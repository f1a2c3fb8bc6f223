/*
 * Grasshopper component that runs a cyclic cellular automaton on mesh faces and replays its
 * recorded states. When Calculation is true, a ReactionSpiralCrystallizationMeshFaces object is
 * built from the mesh, state count, threshold, neighbourhood choice, iteration and record counts
 * and seed, and its record tree is kept in fields. On every later solve, with or without a new
 * run, Time picks one record. That record is turned into coloured meshes through
 * MeshMultiMaterial, using a gradient taken from the Gradient input or a default. The stored
 * fields let Time be scrubbed without rerunning the automaton.
 */
using System;
using System.Drawing;

using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;

using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using ELDEREX;
using Grasshopper.Kernel.Special;
using Rhino;
using Grasshopper.GUI.Gradient;

namespace Nautilus.MeshCalc
{
    public class ReactionCyclicCellularAutomatonComponent1 : GH_Component
    {
        /// <summary>
        /// Records from the last run, one branch per record; they are kept between solves so that
        /// changing Time alone re-renders without recomputing.
        /// </summary>
        DataTree<int> dt_A_IN;
        /// <summary>
        /// Last simulation object; it stays null until the first run, and all output is gated on
        /// it.
        /// </summary>
        ELDEREX.ReactionSpiralCrystallizationMeshFaces reaction;
        /// <summary>
        /// Index of the gradient input, captured at registration and used to look up that input's
        /// source.
        /// </summary>
        int inputGradient;

        GH_Document GrasshopperDocument;
        IGH_Component Component;

        public ReactionCyclicCellularAutomatonComponent1()
          : base("Reaction Automaton on Faces", "ReactionAutomatonFs",
            "Spiral Crystallization / Cyclic cellular automaton using Mesh Faces https://en.wikipedia.org/wiki/Cyclic_cellular_automaton",
            "Nautilus", "xTest")
        {
            dt_A_IN = new DataTree<int>();
            reaction = null;

        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary ;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh, a good triangulated mesh is recommanded, mesh could be colored, Red is the inital A concentration value and Green is initial B concentration value", GH_ParamAccess.item);
            pManager.AddIntegerParameter("States", "States", "Number of states >=1", GH_ParamAccess.item, 4);
            pManager.AddIntegerParameter("Thresold", "Th", "Number of adjacent vertex [1, 6]", GH_ParamAccess.item, 2);
            pManager.AddBooleanParameter("Neigborhood", "Nhd", "If true von Neumann neighborhood (4 faces) or if false Moore neighborhood (6)", GH_ParamAccess.item, true);
            pManager.AddIntegerParameter("Number of iterations", "N", "Number of iterations", GH_ParamAccess.item, 500);
            pManager.AddIntegerParameter("Number of records", "nR", "Number of records", GH_ParamAccess.item, 100);
            pManager.AddIntegerParameter("Seed", "Seed", "Seed", GH_ParamAccess.item, 759);
            pManager.AddBooleanParameter("Calculation", "C", "Set true to calculate", GH_ParamAccess.item, false);
            pManager.AddNumberParameter("Time", "t", "Unit time [0, 1]", GH_ParamAccess.item, 0.0);

            inputGradient = pManager.AddGenericParameter("Gradient", "Gr", "Connect a Gradient to control the output coloring", GH_ParamAccess.item);
            pManager[inputGradient].Optional = true;

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Meshes", "M", "One mesh for each material", GH_ParamAccess.list);
            pManager.AddNumberParameter("Cell state for each face", "Cf", "Cell State for eache mesh face", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {

            Component = this;
            GrasshopperDocument = OnPingDocument();

            //**************
            // INPUT
            //**************
            Mesh mesh = null;

            if (!DA.GetData(0, ref mesh))
            { return; }


            int states = 4, threshold=2;
            DA.GetData(1, ref states);
            DA.GetData(2, ref threshold);

            bool withHoodN4 =true;
            DA.GetData(3, ref withHoodN4);

            int numberIterations = 500, numberRecords=10;
            DA.GetData(4, ref numberIterations);
            DA.GetData(5, ref numberRecords);
            // Integer division: 500 iterations with 100 records gives 5 and no warning, while
            // 20000 with 100 gives 200 and warns; the run proceeds either way.
            if(numberIterations / numberRecords > 100)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Number of records will be more than ");
            }
            int seed = 789;
            DA.GetData(6, ref seed);


            bool run=false;
            DA.GetData(7, ref run);

            double time = 0.0;
            DA.GetData(8, ref time);

            // Greyscale is kept when nothing feeds the gradient input.
            GH_Gradient g = GH_Gradient.GreyScale();

            if (Params.Input[inputGradient].Sources.Count > 0)
            {
                // The source's top-level document object is looked up so that a gradient control
                // wired to this input can be used directly.
                Guid id = Params.Input[inputGradient].Sources[0].Attributes.GetTopLevel.DocObject.InstanceGuid;
                IGH_DocumentObject obj = GrasshopperDocument.FindObject(id, true);

                if (obj != null)
                {
                    GH_GradientControl control = obj as GH_GradientControl;
                    if (control != null && control.Gradient != null)
                    {
                        g = control.Gradient;
                    }
                    else
                    {
                        // For any other source the value is read as a wrapped object and cast to a
                        // gradient; a failed cast falls back to EarthlyBrown, while a failed read
                        // ends the solve with no output.
                        GH_ObjectWrapper wrapValue = null;
                        if (!DA.GetData(inputGradient, ref wrapValue)) return;

                        if (!wrapValue.CastTo(out g))
                        { g = GH_Gradient.EarthlyBrown(); }
                    }
                }
                else
                {
                    GH_ObjectWrapper wrapValue = null;
                    if (!DA.GetData(inputGradient, ref wrapValue)) return;

                    if (!wrapValue.CastTo(out g))
                    { g = GH_Gradient.EarthlyBrown(); }
                }
            }

            // Only a true Calculation input rebuilds the automaton from the current inputs;
            // otherwise the stored records are reused.
            if (run)
            {
                reaction = new ReactionSpiralCrystallizationMeshFaces(mesh, states, threshold, numberIterations, numberRecords, seed, withHoodN4);
                dt_A_IN = reaction.dt_records;
            }

            if(reaction != null)
            {
                if(dt_A_IN.BranchCount > 0)
                {
                    // Time picks a record by truncation: with 100 records, t = 0.5 gives step 50,
                    // and t = 1.0 gives 100, which is clamped to the last index 99.
                    int step = (int)(time * dt_A_IN.BranchCount);
                    if (step >= dt_A_IN.BranchCount)
                    {
                        step = dt_A_IN.BranchCount - 1;
                    }

                    // The chosen record branch is given to MeshMultiMaterial together with the
                    // current input mesh, and GetSeparateMeshes returns the meshes coloured with
                    // gradient g.
                    MeshMultiMaterial kde = new MeshMultiMaterial(mesh, dt_A_IN.Branch(step), true, 0.001, 5);
                    DA.SetDataList(0, kde.GetSeparateMeshes(g));
                    // The full record tree is output, not just the selected step.
                    DA.SetDataTree(1, dt_A_IN);
                }
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return null;
            }
        }



        public override Guid ComponentGuid
        {
            get { return new Guid("A05E966A-4383-4EB3-910E-54D4B52D7D3F"); }
        }
    }
}
