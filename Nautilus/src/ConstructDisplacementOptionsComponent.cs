/*
 * Builds a DisplacementOptions value from four optional inputs. It turns the source integer into
 * an ElevationSource and copies the scale, midtone offset and invert flag as given. The result is
 * meant for the displacement input of the image-to-mesh component, which passes it to the
 * sampler's mesh builders.
 */
using Grasshopper.Kernel;
using System;
using System.Drawing;
using ELDEREX;

namespace Nautilus
{
    /// <summary>
    /// Grasshopper component to construct DisplacementOptions.
    /// </summary>
    public class ConstructDisplacementOptionsComponent : GH_Component
    {
        public ConstructDisplacementOptionsComponent()
          : base("Construct Displacement Options", "DisplaceOpts",
              "Constructs displacement options for heightmap deformation on meshes.",
              "Nautilus", "ImageColors")
        {
        }

        public override GH_Exposure Exposure
        {
            get
            {
                // The component is hidden when the licence level is below 3.
                if (ELDEREX.SingletonLicence.Instance.GetLicenceLevel() < 3) return GH_Exposure.hidden;
                return (GH_Exposure)256;
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Source", "Src", "0: None, 1: Brightness (Luma), 2: Alpha", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Scale", "Scale", "Displacement height scale factor", GH_ParamAccess.item, 10.0);
            pManager.AddNumberParameter("Midtone Offset", "Offset", "Base offset subtracted before scaling (e.g. 0.5 centers midtones)", GH_ParamAccess.item, 0.0);
            pManager.AddBooleanParameter("Invert", "Inv", "Invert the elevation values", GH_ParamAccess.item, false);

            // Every input is optional and has a default, so an unwired component still outputs the
            // Brightness source, scale 10, offset 0 and no inversion.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Displacement Options", "Displace", "DisplacementOptions instance", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int srcIndex = 1;
            double scale = 10.0;
            double offset = 0.0;
            bool invert = false;

            DA.GetData(0, ref srcIndex);
            DA.GetData(1, ref scale);
            DA.GetData(2, ref offset);
            DA.GetData(3, ref invert);

            ElevationSource source;
            // Only 0, 1 and 2 are mapped. Any other value, such as 5 or -1, raises a warning and
            // falls back to Brightness, so an options object is always produced.
            switch (srcIndex)
            {
                case 0: source = ElevationSource.None; break;
                case 1: source = ElevationSource.Brightness; break;
                case 2: source = ElevationSource.Alpha; break;
                default:
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Invalid source index. Defaulting to Brightness (1).");
                    source = ElevationSource.Brightness;
                    break;
            }

            // Scale, offset and invert are passed through without range checks, so negative scales
            // or offsets reach the code that reads DisplacementOptions unchanged.
            var result = new DisplacementOptions
            {
                Source = source,
                Scale = scale,
                MidtoneOffset = offset,
                Invert = invert
            };

            // The value is wrapped as a generic object; the image-to-mesh component type-checks it
            // before use.
            DA.SetData(0, result);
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
            get { return new Guid("E84D7A29-6C31-4F20-B881-893C41221D40"); }
        }
    }
}
