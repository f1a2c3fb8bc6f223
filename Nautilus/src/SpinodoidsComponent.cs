/*
 * Computes a weight for every point of a mesh from a set of planes, each with its own wavelength,
 * phase, amplitude and radius, and returns the mesh coloured in grey by those weights together
 * with the raw values. SolveInstance reads the mesh first, then the plane list, then four
 * per-plane number lists, each passed with the plane count to ELDEREX.Tools.FillListRepeatLast,
 * and finally a single power value. All of these go into one SpinodoidPlanes object, whose
 * WeightsSinus call yields one weight array that feeds both outputs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Nautilus.Properties;
using Grasshopper.Kernel;
using Rhino.Geometry;
using ELDEREX;


namespace Nautilus
{
    public class SpinodoidsComponent : GH_Component
    {

        public SpinodoidsComponent() : base(
          "Spinodoids",
          "Spinodoids",
          "Spinodoid weights on cloud of Points carried by a Mesh, Equations from Sam Example https://discourse.mcneel.com/t/isopod-implicit-surface-tools/188951/78",
          "Nautilus", "MeshCalc") { }


        /// <summary>
        /// Tertiary exposure places the component in the third group of the MeshCalc panel in the
        /// Grasshopper ribbon.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Points", "mP", "Mesh used for its points", GH_ParamAccess.item);
            // Each plane defines one term of the weighting; the wavelength, phase, amplitude and
            // radius lists are matched to this list by position.
            pManager.AddPlaneParameter("Planes", "Pl", "Planes, by default Plane YZ", GH_ParamAccess.list, Plane.WorldYZ);
            pManager[1].Optional = true;
            pManager.AddNumberParameter("Wavelengths", "Wl", "Wavelength (s), on value for all or multpliple values, by default 1, if list as less values than the number of planes, last value is repeated", GH_ParamAccess.list, new List<double> { 1.0 });
            pManager[2].Optional = true;
            pManager.AddNumberParameter("Phases", "Ph", "Phases, by default 0, if list as less values than the number of planes, last value is repeated", GH_ParamAccess.list, new List<double> { 0.0 });
            pManager[3].Optional = true;
            pManager.AddNumberParameter("Amplitudes", "Amp", "Amplitudes, by default 1, if list as less values than the number of planes, last value is repeated", GH_ParamAccess.list, new List<double> { 1.0 });
            pManager[4].Optional = true;
            pManager.AddNumberParameter("Radiuses", "R", "Radiuses of effect, 1 by default, if list as less values than the number of planes, last value is repeated", GH_ParamAccess.list, new List<double> { 1.0 });
            pManager[5].Optional = true;
            pManager.AddNumberParameter("Power", "P", "Power of the Bump Function", GH_ParamAccess.item, 2.0);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "mPC", "Colored Mesh", GH_ParamAccess.item);
            pManager.AddNumberParameter("Weights", "wP", "Weigths on Points", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh meshInput = null;
            // Without a mesh nothing is computed and both outputs stay empty.
            if (!DA.GetData(0, ref meshInput)) return;
            List<Plane> planeInput = new List<Plane>();
            // If no plane data arrives, the list falls back to Plane.WorldYZ, so planeInput.Count
            // is at least 1 when it is used as the target length below.
            if (!DA.GetDataList(1, planeInput)) planeInput.Add(Plane.WorldYZ);

            
            List<double> wavelength = new List<double>();
            if (!DA.GetDataList(2, wavelength)) wavelength.Add(1.0);

            // The plane count is the target length, so per the input description one wavelength of
            // 2 with three planes is meant to give each of the three planes a wavelength of 2.
            wavelength = ELDEREX.Tools.FillListRepeatLast(wavelength, planeInput.Count, 1);

            List<double> phases = new List<double>();
            if (!DA.GetDataList(3, phases)) phases.Add(0.0);

            phases = ELDEREX.Tools.FillListRepeatLast(phases, planeInput.Count, 0);

            List<double> amplitudes = new List<double>();
            if (!DA.GetDataList(4, amplitudes)) amplitudes.Add(1.0);

            amplitudes= ELDEREX.Tools.FillListRepeatLast(amplitudes, planeInput.Count, 1);

            List<double> radiuses = new List<double>();
            if (!DA.GetDataList(5, radiuses)) radiuses.Add(1.0);

            radiuses = ELDEREX.Tools.FillListRepeatLast(radiuses, planeInput.Count, 1);

            double power = 2;
            // If the Power input yields nothing, the value stays at 2, matching the registered
            // default.
            DA.GetData(6, ref power);


            SpinodoidPlanes spinDP = new SpinodoidPlanes(planeInput,wavelength,phases, amplitudes, radiuses, power);

            // One array of weights is produced; a ToList copy of it drives the grey colouring,
            // while the array itself becomes the second output.
            double[] weights = spinDP.WeightsSinus(meshInput, true);

            DA.SetData(0, MeshTools.ColorMeshListGreyScale(meshInput,weights.ToList()));
            DA.SetDataList(1, weights);

        }

        protected override Bitmap Icon
        {
            get
            {

                return Nautilus.Properties.Resources.SpinodoidsComponent;
            }
        }

        public override Guid ComponentGuid
        {
            // The GUID identifies the component in saved Grasshopper files, so changing it breaks
            // existing definitions that use it.
            get { return new Guid("EC4E59A1-B486-44BC-BC8F-561872583B0A"); }
        }
    }
}
