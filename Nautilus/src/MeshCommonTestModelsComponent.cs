/*
 * Loads one mesh from a fixed list of public OBJ test models. The Item input picks a URL, and the
 * file is downloaded into the system temp folder when it is missing and the Download toggle is on.
 * ObjParser then converts the file into a Rhino mesh. When inputs 0 to 2 have no sources,
 * SolveInstance first calls InputTools helpers, passing the component and its document by ref,
 * which is why both are stored in fields. Loading waits and retries only on IOException; the temp
 * path is always output, the mesh only when loading succeeded.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using ELDEREX;
using System.Net;
using System.IO;
using System.Threading;

namespace Nautilus
{
    public class MeshCommonTestModelsComponent : GH_Component
    {
        /// <summary>
        /// Set on each solve from OnPingDocument and passed by ref to the InputTools helpers along
        /// with Component.
        /// </summary>
        GH_Document GrasshopperDocument;
        IGH_Component Component;

        // ----------------------------------------------------------------
        public MeshCommonTestModelsComponent() : base("Common Test Models", "TestModels", "Download from internet some common test models provided by Alec Jacobson https://github.com/alecjacobson/common-3d-test-models/tree/master?tab=readme-ov-file\n" +
            "if there is an error it means that file is downloading\nIf models are already in temp files they are not downloaded\nthis tools will wait up to 10 seconds until the model is downloaded", "Nautilus", "Mesh")
        {

        }

        // ----------------------------------------------------------------
        public override GH_Exposure Exposure => GH_Exposure.primary;

        // ----------------------------------------------------------------
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Item", "I", "Item number [0, 22]", GH_ParamAccess.item, 0);
            pManager.AddBooleanParameter("FlipYZ", "YZ", "Map OBJ Y to Rhino Z", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Download", "D", "If true, file will be downloaded in temporary file", GH_ParamAccess.item, true);
        }

        // ----------------------------------------------------------------
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh in the OBJ file", GH_ParamAccess.item);
            pManager.AddTextParameter("FilePath", "F", "Filepath of OBJ file", GH_ParamAccess.item);
        }

        // ----------------------------------------------------------------
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Component = this;
            GrasshopperDocument = OnPingDocument();

            // Inputs
            if (Component.Params.Input[0].SourceCount == 0)
            {
                InputTools.AlecJacobsonList(ref Component, ref GrasshopperDocument, 0, 11);
            }

            int index = 0;
            DA.GetData(0, ref index);
            // GetUrlAdress indexes its list directly, so an Item value outside 0 to 23 throws
            // here.
            string url = GetUrlAdress(index);

            bool flipYZ = true;
            if (Component.Params.Input[1].SourceCount == 0)
            {
                InputTools.ToggleButton(ref Component, ref GrasshopperDocument, 1, 11, flipYZ);
            }
            DA.GetData(1, ref flipYZ);

            // This false is only handed to the helper; GetData then replaces it with the connected
            // value or the registered default true.
            bool doDownload = false;
            if (Component.Params.Input[2].SourceCount == 0)
            {
                InputTools.ToggleButton(ref Component, ref GrasshopperDocument, 2, 11, doDownload);
            }
            DA.GetData(2, ref doDownload);

            // Get Temp file of the obj model
            string filePath = Path.Combine(Path.GetTempPath(), Path.GetFileName(url));

            // Download only when the file is missing and the toggle is on; with the toggle off and
            // no cached file, loading below finds nothing and only the path is output.
            if (!File.Exists(filePath)&doDownload)
            {
                // Download the file from the URL and save it to the specified path
                using (WebClient webClient = new WebClient())
                {
                    // DownloadFile returns once the file is written, so the load loop below
                    // finds it complete.
                    webClient.DownloadFile(new Uri(url), filePath);
                }
            }

            // Try to load the mesh multiple times
            Rhino.Geometry.Mesh mesh = null;
            int maxRetries = 10; // Maximum number of retries
            int delayMilliseconds = 1000; // Delay between retries in milliseconds

            // Each pass either loads and breaks, or breaks without loading when the file is absent
            // or not .obj, so only an IOException keeps the loop going; ten failing passes wait
            // about ten seconds in total.
            for (int i = 1; i <= maxRetries; i++)
            {
                try
                {
                    // string.Equals is case-sensitive here, so a path ending in .OBJ is skipped
                    // and mesh stays null.
                    if (File.Exists(filePath) && Path.GetExtension(filePath).Equals(".obj"))
                    {
                        // Load .obj file
                        ObjParser.Obj myModel = new ObjParser.Obj();
                        myModel.LoadObj(filePath);
                        mesh = myModel.ToMesh(flipYZ,false);
                    }
                    break; // Exit the loop if the file is successfully loaded
                }
                catch (IOException)
                {
                    // Every caught IOException waits delayMilliseconds before the next attempt.
                    if (i <= maxRetries)
                    {
                        // Wait for the specified delay before retrying
                        Thread.Sleep(delayMilliseconds);
                    }
                    continue; // Continue to the next iteration of the loop
                }
            }

            // A null mesh leaves output 0 empty, while output 1 still receives the path.
            if (mesh != null)
            {
                DA.SetData(0, mesh);
            }
            DA.SetData(1, filePath);
        }

        /// <summary>
        /// Maps an item number to a model URL by list position; the list holds 24 entries, so valid
        /// numbers are 0 to 23, and any other number throws ArgumentOutOfRangeException.
        /// </summary>
        public string GetUrlAdress(int number)
        {
            // The list is rebuilt on every call.
            var urlList = new List<string> {
                "https://raw.githubusercontent.com/alecjacobson/common-3d-test-models/master/data/alligator.obj",
                "https://raw.githubusercontent.com/alecjacobson/common-3d-test-models/master/data/armadillo.obj",
                "https://raw.githubusercontent.com/alecjacobson/common-3d-test-models/master/data/beast.obj",
                "https://raw.githubusercontent.com/alecjacobson/common-3d-test-models/master/data/beetle.obj",
                "https://raw.githubusercontent.com/alecjacobson/common-3d-test-models/master/data/beetle-alt.obj",
                "https://raw.githubusercontent.com/alecjacobson/common-3d-test-models/master/data/bimba.obj",
                "https://raw.githubusercontent.com/alecjacobson/common-3d-test-models/master/data/cheburashka.obj",
                "https://raw.githubusercontent.com/alecjacobson/common-3d-test-models/master/data/cow.obj",
                "https://raw.githubusercontent.com/alecjacobson/common-3d-test-models/master/data/fandisk.obj",
                "https://raw.githubusercontent.com/alecjacobson/common-3d-test-models/master/data/happy.obj",
                "https://raw.githubusercontent.com/alecjacobson/common-3d-test-models/master/data/homer.obj",
                "https://raw.githubusercontent.com/alecjacobson/common-3d-test-models/master/data/horse.obj",
                "https://raw.githubusercontent.com/alecjacobson/common-3d-test-models/master/data/igea.obj",
                "https://raw.githubusercontent.com/alecjacobson/common-3d-test-models/master/data/lucy.obj",
                "https://raw.githubusercontent.com/alecjacobson/common-3d-test-models/master/data/max-planck.obj",
                "https://raw.githubusercontent.com/alecjacobson/common-3d-test-models/master/data/nefertiti.obj",
                "https://raw.githubusercontent.com/alecjacobson/common-3d-test-models/master/data/ogre.obj",
                "https://raw.githubusercontent.com/alecjacobson/common-3d-test-models/master/data/rocker-arm.obj",
                "https://raw.githubusercontent.com/alecjacobson/common-3d-test-models/master/data/spot.obj",
                "https://raw.githubusercontent.com/alecjacobson/common-3d-test-models/master/data/stanford-bunny.obj",
                "https://raw.githubusercontent.com/alecjacobson/common-3d-test-models/master/data/suzanne.obj",
                "https://raw.githubusercontent.com/alecjacobson/common-3d-test-models/master/data/teapot.obj",
                "https://raw.githubusercontent.com/alecjacobson/common-3d-test-models/master/data/xyzrgb_dragon.obj",
                "https://raw.githubusercontent.com/alecjacobson/common-3d-test-models/master/data/woody.obj"
            };

            return urlList[number];
        }

        // ----------------------------------------------------------------
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.MeshCommonModelsComponent;
            }
        }

        // ----------------------------------------------------------------
        public override Guid ComponentGuid => new Guid("869148F3-97E0-4645-B703-8434F6A5B9C3");

    }
}
