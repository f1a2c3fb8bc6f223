/*
 * Turns closed planar polylines into finger-jointed flat parts. When a finger-joint object is
 * supplied, it also turns each part into a solid plate of that object's thickness. SolveInstance
 * reads eleven inputs by position and can reorient the curves first. It then passes them to
 * PlanarPolygonWithTabs for tabbing and writes the contours, negative curves and planes as trees.
 * Next it extrudes each closed contour into a capped brep for the last output, and builds side,
 * face and opposite-face meshes that DrawViewportMeshes shades with per-branch colours. The
 * preview lists and bounds are instance state that each solve clears and refills, and ClippingBox
 * hands the bounds to the viewport.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using ELDEREX;
using Rhino.Display;
using Rhino.Geometry;

namespace Nautilus
{
    public class TabsMake2Component : GH_Component
    {

        /// <summary>
        /// Preview meshes and their colours are parallel lists: entry i of _previewColors shades
        /// entry i of _previewMeshes. Every Add to one is paired with an Add to the other, and
        /// DrawViewportMeshes relies on that pairing to index both with the same i.
        /// </summary>
        private List<Mesh> _previewMeshes = new List<Mesh>();
        private List<Mesh> _previewMeshesSides = new List<Mesh>();

        private List<Color> _previewColors = new List<Color>();
        private List<Color> _previewColorsSides = new List<Color>();

        /// <summary>
        /// Union of the bounding boxes of all preview meshes. It is reset at the start of each
        /// solve and returned by ClippingBox so the viewport's clipping box includes the whole
        /// shaded preview.
        /// </summary>
        private BoundingBox _previewBounds = BoundingBox.Empty;

        /// <summary>
        /// The colour range and darkening factor are kept as fields. Each solve overwrites them
        /// from inputs 8 to 10 and clamps them before they reach Random.Next.
        /// </summary>
        private int minRGB = 30;
        private int maxRGB = 230;
        private double coeff = 0.5;

        protected override Bitmap Icon => Properties.Resources.tabs_Make2;


        public override GH_Exposure Exposure
        {
            get
            {
                // Because the absolute value is compared, a licence level of 0 hides the
                // component, while levels such as -1 or 1 show it in the fourth ribbon group.
                if (Math.Abs(SingletonLicence.Instance.GetLicenceLevel()) < 1)
                {
                    return GH_Exposure.hidden;
                }

                return GH_Exposure.quarternary;
            }
        }

        public override Guid ComponentGuid => new Guid("699F716C-EFB0-4FAC-8FB3-F14193030C50");

        public TabsMake2Component() : base("Make Finger Joint 2", "FingerJoint2",
            "Make Finger Joint on polygon described by closed planar polylines ",
            "Nautilus", "Make")
        {
        }

        /// <summary>
        /// SolveInstance reads these inputs by position, 0 to 10, so inserting or reordering a
        /// parameter here shifts every DA.GetData index used there.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "C", "Curves as closed planar polylines",
                GH_ParamAccess.list);
            pManager.AddGenericParameter("FingerObject", "Finger",
                "Instance of a Finger Joint object (Regular, Two Fingers or Bits Coded)", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Boolean", "B", "If true, calculate unions of curves", GH_ParamAccess.item,
                true);

            pManager.AddBooleanParameter("Clipper", "C", "If true, use clipper instead use Rhino",
                GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("AddCutters", "A", "If true, add lateral cutters", GH_ParamAccess.item, true);
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance used Clipper, divided by 10 for Rhino",
                GH_ParamAccess.item, 0.01);
            pManager.AddIntegerParameter("Orient", "O",
                "If 0 curves orientation is not changed, if 1 consistant orientation, if 2 consistant orientation flipped",
                GH_ParamAccess.item, 0);

            pManager.AddBooleanParameter("Corner", "Corner", "If true will add a tab in 90° Cubic Corner ",
                GH_ParamAccess.item, false);

            pManager.AddIntegerParameter("MinRGB", "MinRGB", "",
                GH_ParamAccess.item, 30);
            pManager.AddIntegerParameter("MaxRGB", "MaxRGB", "",
                GH_ParamAccess.item, 230);
            pManager.AddNumberParameter("Coeff", "Coeff", "Coeff to darken the side of the objects", GH_ParamAccess.item,
                0.5);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Contours", "C", "Contours for a face in each branch",
                GH_ParamAccess.tree);
            pManager.AddCurveParameter("Negative", "N", "Negative curves (for cutting)", GH_ParamAccess.tree);
            pManager.AddPlaneParameter("Planes", "P", "Plane for a face in each branch",
                GH_ParamAccess.tree);
            
            pManager.AddBrepParameter("Breps", "B", "3d objects as brep",
                GH_ParamAccess.list);
            
            // All four outputs have their default preview hidden; the component draws its own
            // shaded meshes instead.
            pManager.HideParameter(0);
            pManager.HideParameter(1);
            pManager.HideParameter(2);
            pManager.HideParameter(3);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The preview state is cleared before any input is read, so an early return for
            // missing curves leaves an empty preview rather than the previous solve's meshes.
            _previewMeshes.Clear();
            _previewColors.Clear();
            _previewMeshesSides.Clear();
            _previewColorsSides.Clear();
            _previewBounds = BoundingBox.Empty;

            List<Curve> inputCurves = new List<Curve>();

            if (!DA.GetDataList(0, inputCurves)) return;
            
            TabsAbstract tabsMake = null;
            IGH_Goo goo = null;
            // If the Finger input is missing or can't be cast to TabsAbstract, tabsMake stays
            // null. It is still passed to the tabbing call, but the brep and preview block below
            // is skipped.
            if (DA.GetData(1, ref goo))
            {
                TabsAbstract tabsAbstract = null;
                if (goo != null && goo.CastTo(out tabsAbstract)) tabsMake = tabsAbstract;
            }

            bool boolean = true;
            DA.GetData(2, ref boolean);

            bool bUsingUnion = true;
            bool bClipper = true;
            DA.GetData(3, ref bClipper);

            bool addCutters = true;
            DA.GetData(4, ref addCutters);

            double tolerance = 0.01;
            DA.GetData(5, ref tolerance);

            int newOriental = 0;
            DA.GetData(6, ref newOriental);

            bool addCornerTabs = false;
            DA.GetData(7, ref addCornerTabs);

            
            DA.GetData(8, ref minRGB);
            // Both bounds are clamped to 0..255 and swapped when reversed, because Random.Next
            // throws when its lower bound exceeds the upper one. For example, inputs 240 and -5
            // become 240 and 0, then swap to min 0 and max 240.
            minRGB = Math.Min(Math.Max(minRGB, 0), 255);
            DA.GetData(9, ref maxRGB);
            maxRGB = Math.Min(Math.Max(maxRGB, 0), 255);
            if (maxRGB < minRGB)
            {
                int tmp = maxRGB;
                maxRGB = minRGB;
                minRGB = tmp;
            }

            DA.GetData(10, ref coeff);
            // Clamping coeff to 0..1 keeps the darkened side channels between 0 and maxRGB. For
            // example, coeff 0.5 with a draw of 180 gives a channel of 90.
            coeff = Math.Min(Math.Max(coeff, 0), 1);
            
            // The polygon receives one hundredth of the tolerance, while the tabbing call below
            // gets the full value; with the default 0.01 the constructor sees 0.0001.
            PlanarPolygonWithTabs polygonWithTabs = new PlanarPolygonWithTabs(inputCurves, tolerance / 100.0);


            // For any positive Orient, the curves are given a consistent orientation; Orient 2
            // then reverses each curve in place. The polygon is rebuilt from that list, replacing
            // the one built above. A positive value other than 2 acts like 1, and 0 or a negative
            // value keeps the input orientation.
            if (newOriental > 0)
            {
                List<Curve> reorient = CurveTools.OrientPolylinesConsistently(inputCurves, tolerance);
                List<Curve> reorient2 = new List<Curve>();

                foreach (var curve in reorient)
                {
                    if (newOriental == 2)
                        curve.Reverse();
                    reorient2.Add(curve);
                }

                polygonWithTabs = new PlanarPolygonWithTabs(reorient2, tolerance / 100.0);
            }


            Tuple<DataTree<Curve>, DataTree<Plane>, DataTree<Curve>> res = null;
            if (bUsingUnion)
            {
                res = polygonWithTabs.GetTabedUsingUnion(tabsMake, tolerance, bClipper, addCutters, boolean, addCornerTabs);
            }
            else
            {
                res = polygonWithTabs.GetTabed(tabsMake, tolerance, bClipper, boolean);
            }

            // The tuple order differs from the output order: Item1 contours go to output 0, Item3
            // negatives to output 1 and Item2 planes to output 2.
            DA.SetDataTree(0, res.Item1);
            DA.SetDataTree(1, res.Item3);
            DA.SetDataTree(2, res.Item2);

            List<Brep> breps = new List<Brep>();
            
            // Solids and preview need the finger object's thickness, so they are built only when
            // that object and both the contour and plane trees exist; otherwise output 3 is an
            // empty list.
            if (tabsMake != null && res.Item1 != null && res.Item2 != null)
            {
                double thk = tabsMake.Thickness; 
                // The active document's absolute tolerance is used when making planar breps, or
                // 0.001 when no document is open.
                double tol = (Rhino.RhinoDoc.ActiveDoc != null) ? Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance : 0.001;

                // Petite random pour différencier les couleurs de chaque branche
                Random rnd = new Random(1337);

                // Contour branch i is paired with plane branch i by index. A branch is skipped
                // when it has no curves or when no plane branch with the same index exists or
                // holds any planes.
                for (int i = 0; i < res.Item1.Branches.Count; i++)
                {
                    // Les contours percés : branche i du Tree
                    var branchCurves = res.Item1.Branches[i];
                    // Les plans : branche i du Tree
                    var branchPlanes = (i < res.Item2.Branches.Count) ? res.Item2.Branches[i] : null;
                    
                    if (branchCurves == null || branchCurves.Count == 0 || 
                        branchPlanes == null || branchPlanes.Count == 0)
                        continue;

                    // coloriage aléatoire
                    Color colA = Color.FromArgb(255, rnd.Next(minRGB,maxRGB), rnd.Next(minRGB,maxRGB), rnd.Next(minRGB,maxRGB));
                    // Random.Next excludes its upper bound, so each channel lies in minRGB to
                    // maxRGB - 1, or is exactly minRGB when the two are equal. colB draws fresh
                    // values, multiplies them by coeff and truncates: coeff 0.5 with a draw of 151
                    // gives 75. The fixed seed repeats the same colour sequence on each solve, so
                    // a branch keeps its colours while the same branches before it are coloured.
                    Color colB = Color.FromArgb(255, (int)(coeff*rnd.Next(minRGB,maxRGB)), (int)(coeff*rnd.Next(minRGB,maxRGB)), (int)(coeff*rnd.Next(minRGB,maxRGB)));
                    
                    foreach (var crv in branchCurves)
                    {
                        // Only closed contours can bound a planar face and a capped solid, so null
                        // or open curves yield neither a brep nor a preview.
                        if (crv == null || !crv.IsClosed) continue;
                        
                        // On extrude la courbe de thk, avec les faces de fermeture
                        Extrusion extrudeCap = Extrusion.Create(crv, thk, true); // true => cap
                        // Extrusion.Create may return null, for example with a zero thickness, and
                        // then no brep is added for this curve.
                        Brep breEx = extrudeCap?.ToBrep();
                        if (breEx != null) breps.Add(breEx);
                       
                        // The preview is assembled from separate pieces so faces and sides can
                        // take different colours: this planar brep supplies the face, and the
                        // uncapped extrusion below supplies the side walls.
                        Brep[] breps1 = Brep.CreatePlanarBreps(crv, tol);
                       
                        // L’extrusion sur l’axe Z
                        var extr1 = Extrusion.Create(crv, thk,false);

                        // If the planar brep or the side extrusion fails, this contour gets no
                        // preview, although its capped brep may already be in the output list.
                        if (breps1!=null && breps1.Length>0 && extr1!=null)
                        {
                            // Side meshes take the darker colB, while both faces take colA.
                            Mesh[] meshesExtr = Mesh.CreateFromBrep(extr1.ToBrep() , MeshingParameters.FastRenderMesh);
                            if (meshesExtr!=null)
                            {
                                foreach (var me in meshesExtr)
                                {
                                    _previewMeshes.Add(me);
                                    _previewColors.Add(colB);
                                    _previewBounds.Union(me.GetBoundingBox(true));
                                }
                            }

                            // Only the first planar brep is meshed; if CreatePlanarBreps returns
                            // several, the others are not previewed.
                            var brepTop = breps1[0];
                            var meshesTop = Mesh.CreateFromBrep(brepTop, MeshingParameters.FastRenderMesh);
                            if (meshesTop != null)
                            {
                                foreach (var me in meshesTop)
                                {
                                    _previewMeshes.Add(me);
                                    _previewColors.Add(colA);
                                    _previewBounds.Union(me.GetBoundingBox(true));
                                }
                            }

                            

                            // The opposite face is a copy of the planar face moved thk along the Z
                            // axis of the branch's first plane. For example, with thk 3 and a Z
                            // axis of (0,0,1) it is offset by (0,0,3).
                            var brepBottom = brepTop.DuplicateBrep();
                            brepBottom.Transform(Transform.Translation(branchPlanes[0].ZAxis*thk));
                           
                            var meshesBottom = Mesh.CreateFromBrep(brepBottom, MeshingParameters.FastRenderMesh);
                            if (meshesBottom != null)
                            {
                                foreach (var me in meshesBottom)
                                {
                                    _previewMeshes.Add(me);
                                    _previewColors.Add(colA);
                                    _previewBounds.Union(me.GetBoundingBox(true));
                                }
                            }
                        }
                    }
                    
                }
            }

            // On pousse tout dans l’output
            DA.SetDataList(3, breps);
        }
        
        // Pour definir le bounding box de preview
        public override BoundingBox ClippingBox => _previewBounds;

        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            // Nothing is drawn while the component is disabled or its preview is off. Otherwise
            // each mesh is shaded with the colour at the same index, using a new DisplayMaterial
            // per mesh on every redraw.
            if (Locked || Hidden) return;

            for (int i = 0; i < _previewMeshes.Count; i++)
            {
                var mat = new DisplayMaterial(_previewColors[i]);
                args.Display.DrawMeshShaded(_previewMeshes[i], mat);
            }
        }

    }
}
