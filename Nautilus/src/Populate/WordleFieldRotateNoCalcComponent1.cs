/*
 * Places randomly chosen meshes on a sheet projected onto the XY plane, with orientation driven by
 * a field. Each input object is converted to a mesh and copied at nRotation evenly spaced angles
 * about the origin. The copies are grouped in a tree with one branch per object. The sheet, the
 * options and the field are passed to Wordle.WordleNesting, which returns positions plus object
 * and rotation choices. Those choices are encoded into flat indices, then decoded into object
 * indices, rotate-then-translate transforms and placed meshes. Time spent on the input,
 * calculation and output stages is reported as a blank runtime message.
 */
using Grasshopper.Kernel;
using ELDEREX;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Nautilus.Populate
{
    public class WordleFieldRotateNoCalcComponent1 : GH_Component
    {
        /// <summary>
        /// Both are refreshed at the start of each solve. They are passed by ref to
        /// InputTools.ToggleButton for the boolean inputs.
        /// </summary>
        private GH_Document GrasshopperDocument;
        private IGH_Component Component;
        /// <summary>
        /// Collects the timing text that is shown on the component at the end of each solve.
        /// </summary>
        private string messageTime;

        public WordleFieldRotateNoCalcComponent1()
          : base("Wordle Field Rotate No Calc", "WordleFieldRotateNo", "Place randomly different objects on sheet represented by an the projection on XY plane of an object, objects are placed depending on the field direction", "Nautilus", "Populate")
        {
            messageTime = "No calculation";

        }

        public override GH_Exposure Exposure
        {
            get
            {
                // Puts the component in the fourth exposure group of its panel.
                return GH_Exposure.quarternary;
            }
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Objects", "Objects", "Objects that will be placed", GH_ParamAccess.list);
            pManager.AddIntegerParameter("nRotation", "nRot", "Number of rotations >=1", GH_ParamAccess.item, 4);
            pManager.AddGeometryParameter("Sheet", "Sheet", "A geometry that will be projected on XY plane", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Random Placement", "RndPlace", "If true, the next place is random", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Random Object", "RndObj", "if true at each step a random object is choosen on the list", GH_ParamAccess.item, true);
            pManager.AddIntegerParameter("Seed", "Seed", "Seed", GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter("Trys", "Trys", "Number of trys [1, 100 000 000]", GH_ParamAccess.item, 1000000);
            pManager.AddIntegerParameter("nDiv", "nDiv", "Number of pixels", GH_ParamAccess.item, 800);
            pManager.AddFieldParameter("Field", "Field", "Field used for orienting geometry", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Objects", "Objects", "Objects as list", GH_ParamAccess.list);
            pManager.HideParameter(0);
            pManager.AddIntegerParameter("Index", "Index", "Indexes in flattened list of objects" , GH_ParamAccess.list);
            pManager.AddTransformParameter("Transform", "T", "Transformation", GH_ParamAccess.list);
            pManager.HideParameter(2);
            pManager.AddMeshParameter("Result", "Result", "Objects places", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Component = this;
            GrasshopperDocument = OnPingDocument();

            List<Mesh> ListOfMeshes = new List<Mesh>();
            List<int> Indexs = new List<int>();
            List<Transform> Transforms = new List<Transform>();
            List<Mesh> Results = new List<Mesh>();

            Stopwatch timer1 = new Stopwatch();

            // Timer
            timer1.Start();

            //Get elements
            List<IGH_GeometricGoo> Objects = new List<IGH_GeometricGoo>();
            if (!DA.GetDataList(0, Objects))
                return;

            int nRotation = 1;
            DA.GetData(1, ref nRotation);
            // Forcing at least one rotation keeps the angle step below finite. For example, 4
            // gives π/2, so the copies sit at 0°, 90°, 180° and 270° about the Z axis through the
            // origin.
            nRotation = Math.Max(1, nRotation);
            List<Transform> tRots = new List<Transform>();
            double angleR = Math.PI * 2 / nRotation;
            for (int i = 0; i < nRotation; i++)
            {
                Transform r = Transform.Rotation(i * angleR, Point3d.Origin);
                tRots.Add(r);
            }
            // Branch i holds nRotation rotated copies of object i, in rotation order. The
            // flattened index is therefore i * nRotation + j, which the decoding below depends on.
            DataTree<Mesh> ObjectRotatedTree = new DataTree<Mesh>();

            for (int i = 0; i < Objects.Count; i++)
            {
                Mesh m = null;

                if (GH_Convert.ToMesh(Objects[i], ref m, GH_Conversion.Both))

                {
                    for (int j = 0; j < tRots.Count; j++)
                    {
                        // Each rotation is applied to a fresh duplicate, so the converted mesh m
                        // and the other copies stay unrotated.
                        Mesh m2 = m.DuplicateMesh();
                        m2.Transform(tRots[j]);
                        ObjectRotatedTree.Add(m2, new GH_Path(i));
                    }

                }
                else
                {
                    // A single object that cannot be converted aborts the whole solve. The message
                    // gives its index.
                    throw new Exception("not possible to convert geometry to mesh, index=" + i);
                }

            }

            IGH_GeometricGoo Sheet = null;
            DA.GetData(2, ref Sheet);
            Mesh SheetM = null;

            if (!GH_Convert.ToMesh(Sheet, ref SheetM, GH_Conversion.Both))
            {
                throw new Exception("not possible to convert sheet in mesh");
            }

            bool RndPlace = true;
            int index = 3;

            // Only when nothing is wired into the input does this call InputTools.ToggleButton
            // with the input index, 11 and the current default. The value is read afterwards
            // either way.
            if (Component.Params.Input[index].SourceCount == 0)
            {

                InputTools.ToggleButton(ref Component, ref GrasshopperDocument, index, 11, RndPlace);

            }

            DA.GetData(index, ref RndPlace);

            bool RndObj = true;
            index = 4;

            if (Component.Params.Input[index].SourceCount == 0)
            {

                InputTools.ToggleButton(ref Component, ref GrasshopperDocument, index, 11, RndObj);

            }

            DA.GetData(index, ref RndObj);

            int Seed = 1;
            DA.GetData(5, ref Seed);

            int tryCount = 100000000;
            DA.GetData(6, ref tryCount);
            // Clamps the try count to [1, 100000000].
            tryCount = Math.Min(100000000, Math.Max(1, tryCount));

            int divDens = 800;

            DA.GetData(7, ref divDens);
            // Clamps the pixel division count to [10, 2000].
            divDens = Math.Min(2000, Math.Max(10, divDens));

            var goo = new GH_Field();

            // Without a field the solve stops with no outputs, after the rotated meshes and sheet
            // mesh have already been built.
            if (!DA.GetData(8, ref goo)) { return; }

           
            // The stopwatch is stopped and reset between stages, so each reported time covers only
            // its own stage.
            timer1.Stop();
            var elapsed_time = timer1.Elapsed;
            timer1.Reset();
            messageTime = "Time taken for inputs h:m:s:: " + elapsed_time.ToString(@"m\:ss\.fff");
            timer1.Start();

            var output = Wordle.WordleNesting(ObjectRotatedTree, SheetM, goo, tryCount, RndPlace, RndObj, Seed, divDens);

            timer1.Stop();
            elapsed_time = timer1.Elapsed;

            messageTime += "\nTime taken for calculation h:m:s: : " + elapsed_time.ToString(@"m\:ss\.fff");
            timer1.Reset();
            timer1.Start();



            List<int> IndexesR = new List<int>();

            // The code treats Item2 as the branch (object) index and Item3 as the rotation index
            // within that branch. Both are read with the same i as the positions in Item1.
            var outputs = output.Item2;

            var outputsDecoded = output.Item3;

            for (int i = 0; i < outputs.Count; i++)
            {
                // Encodes the pair as a flat index into the tree. For example, with nRotation = 4,
                // object 2 at rotation 3 gives 2 * 4 + 3 = 11.
                IndexesR.Add(outputs[i]* nRotation + outputsDecoded[i]);
            }

            

            ListOfMeshes = new List<Mesh>();
            // Flattens branch by branch, so the order matches the encoding above.
            for (int i = 0; i < ObjectRotatedTree.BranchCount; i++)
            {
                for (int j = 0; j < ObjectRotatedTree.Branch(i).Count; j++)
                {
                    ListOfMeshes.Add(ObjectRotatedTree.Branch(i)[j]);
                }

            }

            Indexs = new List<int>();
            Transforms = new List<Transform>();

            for (int i = 0; i < IndexesR.Count; i++)
            {
                int M_i = IndexesR[i];

                // Decodes the flat index. 11 / 4 floors to object 2, and 11 % 4 gives rotation 3.
                int IndexO = (int)Math.Floor((double)M_i / nRotation);
                int IndexR = M_i % nRotation;

                Indexs.Add(IndexO);

                Transform T2 = Transform.Translation((Vector3d)output.Item1[i]);

                Transform T1 = tRots[IndexR];

                // Transform.Multiply(T2, T1) applies T1 first. The object is rotated about the
                // origin, then moved to the placement point.
                var T = Transform.Multiply(T2, T1);

                Transforms.Add(T);
            }

            Results = new List<Mesh>();
            for (int i = 0; i < IndexesR.Count; i++)
            {
                // The stored mesh is already rotated, so only the translation is applied here. The
                // result matches applying Transforms[i] to the unrotated object.
                var m=ListOfMeshes[IndexesR[i]].DuplicateMesh();
                m.Transform(Transform.Translation((Vector3d)output.Item1[i]));
                Results.Add(m);
            }

            timer1.Stop();
            elapsed_time = timer1.Elapsed;

            messageTime += "\nTime taken for outputs h:m:s: : " + elapsed_time.ToString(@"m\:ss\.fff");


            DA.SetDataList(0, ListOfMeshes);
            DA.SetDataList(1, Indexs);
            DA.SetDataList(2, Transforms);
            DA.SetDataList(3, Results);

            // The Blank level shows the accumulated timing text on the component without flagging
            // a warning or error.
            AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, messageTime);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Nautilus.Properties.Resources.WordleFieldRotDocument;


        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("36E2A7FF-E120-4BA6-BB67-73D6D6C1E175");
    }
}
