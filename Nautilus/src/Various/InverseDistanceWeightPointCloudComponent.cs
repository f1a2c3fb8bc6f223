/*
 * Grasshopper component that reads sample points, a search radius, a power, a list of grid points
 * and a parallel flag, and outputs one list of numbers computed from them by
 * InverseDistanceWeighting.InverseDistanceWeighting_Cloud. The component only gathers and clamps
 * the inputs. The weighting itself, and the order of the output values, come from that call.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using ELDEREX;
using Rhino;
using Rhino.Geometry;
using Rhino.Render;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Security.AccessControl;
using System.Threading.Tasks;
using System.Windows.Forms;
using Rhino.DocObjects.Tables;
using System.Drawing.Drawing2D;
using System.CodeDom;

namespace Nautilus.Various
{
    public class InverseDistanceWeightPointCloudComponent : GH_Component
    {

        public InverseDistanceWeightPointCloudComponent() : base("Inverse Distance Weighting of points", "InvDistPoints", "Inverse Distance Weighting of points habing a 1 weight https://en.wikipedia.org/wiki/Inverse_distance_weighting", "Nautilus", "Various")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
           
            pManager.AddPointParameter("Points", "Pr", "List of points that have a 1 weight", GH_ParamAccess.list);
            // Radius defaults to 1 and reaches the weighting call unchanged, since no range is
            // enforced on it here.
            pManager.AddNumberParameter("Radius", "Radius", "Radius of search for nearby points > 1", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Power", "Pw", "Power [0.01, 100]", GH_ParamAccess.item, 1);
            pManager.AddPointParameter("Grid", "Pg", "List of points on wich an interpolated weight is searched", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Parallel", "P", "If true parallel calculation", GH_ParamAccess.item, true);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Vectors", "Vp", "Weight for each point", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Point3d> inputPoints = new List<Point3d>();

            // With no sample points the solve stops here, and nothing is written to the output.
            if (!DA.GetDataList(0, inputPoints))
            {
                return;
            }

            double radius = 1;
            DA.GetData(1, ref radius);

            double power = 1;
            DA.GetData(2, ref power);
            // Clamps the exponent into [0.01, 100], so 0 becomes 0.01, 250 becomes 100 and 2 stays
            // 2.
            power = Math.Min(100.0, Math.Max(0.01, power));

            List<Point3d> inputGridPoints = new List<Point3d>();
            // An empty or missing grid also ends the solve before any output is set.
            if (!DA.GetDataList(3, inputGridPoints))
            {
                return;
            }

            bool parallel = true;
            // Defaults to true and is passed on to choose between parallel and sequential
            // evaluation inside the weighting call.
            DA.GetData(4, ref parallel);


            // The result goes out through SetDataList although the output is registered with tree
            // access, so it arrives as a flat list; the order and meaning of each weight are set
            // by InverseDistanceWeighting_Cloud.
            DA.SetDataList(0, InverseDistanceWeighting.InverseDistanceWeighting_Cloud(
                inputPoints, power, radius, inputGridPoints, parallel));
        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.InverseDistanceWeightingPoints;
        public override Guid ComponentGuid => new Guid("6BFD9B2E-6390-465E-84E8-7D48DED25A1C");
    }
}
