/*
 * Turns curves into ellipsoid meshes, with an option to fit them onto a target mesh. Each curve is
 * converted to a polyline at the given precision, and curves that fail to convert are skipped
 * without any message. The remaining polylines, the optional mesh, the height ratio, scale,
 * precision and the two deform flags are passed to MeshTools.EllipsoidFromPolylinesOnMesh, and its
 * list is output unchanged. The licence level from SingletonLicence controls whether the component
 * is visible and whether a warning is shown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Windows.Forms;
using System.ComponentModel;
using Grasshopper.GUI;
using Grasshopper;
using Rhino;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Expressions;
using Grasshopper.Kernel.Parameters;

using ELDEREX;

namespace Nautilus
{
    public class EllipsoidFromPolylineComponent : GH_Component
    {
        public override GH_Exposure Exposure
        {
            get
            {
                // When the licence level is below 1, the component is hidden from the toolbar. At
                // level 1 or higher it appears in the primary section.
                GH_Exposure exposure = GH_Exposure.hidden;

                if (SingletonLicence.Instance.GetLicenceLevel() >= 1) exposure = GH_Exposure.primary;

                return exposure;
            }
        }

        public EllipsoidFromPolylineComponent()
          : base("Ellipsoid from Polyline", "Ellipsoid", "Make ellipsoids from polylines, project them on a mesh", "Nautilus", "Mesh")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "C", "Curves that will transformed to polylines, points of polylines will be used to calculate a bounding ellipse and then an ellipsoid", GH_ParamAccess.list);
            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);
            pManager[1].Optional = true;
            pManager.AddNumberParameter("HeightRatio", "R", "Ratio of height relative to the minimum radius of ellipsoid", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Scale", "S", "Global scale of ellipsoid, deault 1", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Precision", "P", "Precision will give the number of triangles on each ellipsoid, default value of 0.1", GH_ParamAccess.item, 0.1);
            pManager.AddBooleanParameter("Deform", "D", "If true, ellipsoid will be deformed on mesh", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("FollowX", "F", "If true and deform to true, ellipsoid will just be deformed on main axis of ellipsoid", GH_ParamAccess.item, false);
               
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Ellipsoids", "M", "Meshed ellipsoids", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // A low licence only adds a warning and the solve continues. Any limiting of the
            // output would have to happen inside the called tools.
            if (SingletonLicence.Instance.GetLicenceLevel() < 1)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Licence < 1 => Component will output partial results");

            List<Curve> curves = new List<Curve>();

            if (!DA.GetDataList(0, curves)) return;

            Mesh intersectMesh = null;
            // The mesh input is optional, so when nothing is connected intersectMesh stays null
            // and is passed on as null.
            DA.GetData(1, ref intersectMesh);

            double heightRatio = 1.0;
            DA.GetData(2, ref heightRatio);

            double scale = 1.0;
             // Each number and flag keeps its local default only if reading the input fails.
             // Otherwise the input default or the wired value is used.
             DA.GetData(3, ref scale);

            double precision = 0.1;
             DA.GetData(4, ref precision);

            bool deform = false;
            DA.GetData(5, ref deform);

            bool followX = false;
            DA.GetData(6, ref followX);

            List<Rhino.Geometry.Polyline> polylines = new List<Rhino.Geometry.Polyline>();
            foreach (var curve in curves)
            {
                Rhino.Geometry.Polyline polyline = null;
                // Curves that fail to convert are left out, so there can be fewer polylines than
                // input curves. For example, three curves with one failure give two polylines.
                if (CurveTools.ConvertCurveToPolyline(curve, precision, out polyline))
                {
                    polylines.Add(polyline);

                }

            }

            // The same precision value is passed again, after it was already used for the
            // curve-to-polyline conversion.
            List<Mesh> meshedEllipsoids = MeshTools.EllipsoidFromPolylinesOnMesh( polylines, intersectMesh, heightRatio, scale, precision, deform, followX );
            
            DA.SetDataList(0, meshedEllipsoids);
        }
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // Provides an Icon for every component that will be visible in the User Interface.
                // Icons need to be 24x24 pixels.
                return Properties.Resources.EllipsoidFromPolylineComponent;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("9DA45D52-0BBA-42EC-8BC1-8542666384B2"); }
        }
    }
}
