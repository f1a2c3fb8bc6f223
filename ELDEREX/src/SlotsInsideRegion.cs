/*
 * Builds a pattern of slot outlines inside planar regions, steered by lead curves. The constructor
 * sorts the region curves into groups, each with a plane, and shrinks every group inward by half
 * the slot thickness. It then intersects the region with the lead curves and with rings offset
 * outward from them. Each resulting guide is cut into dashes, or left whole, and thickened into
 * slot outlines. Groups are processed in parallel into per-index arrays and then merged into data
 * trees with one branch per group, which the getters return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Clipper2Lib;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using RhinoMath = Rhino.RhinoMath;

namespace ELDEREX
{
    /// <summary>
    /// All computation happens in the constructor; the getters only hand back the trees it filled.
    /// </summary>
    public class SlotsInsideRegion
    {
        List<Curve> curves;
        List<Curve> leadCurves;
        double slot_thickness;
        List<double> segmentsRatio;
        List<double> lengths;

        /// <summary>
        /// Tolerance to be used within calculations.
        /// This could be a bit smaller than doc tol
        /// </summary>
        double clipperTolerance;
        int maxOffsets;
        bool touchEnds;

        /// <summary>
        /// lateral offset in mm. if told in units, it will be updated once slot_thickness is defined
        /// </summary>
        double lateralOffset;

        //output data trees
        DataTree<Polyline> dt_regions;
        DataTree<Polyline> dt_regionsOffseted;
        DataTree<Polyline> dt_guides;
        DataTree<Curve> dt_slots;

        public SlotsInsideRegion(List<Curve> _curves, List<Curve> _leadCurves, double _slot_thickness, double _unitlateralOffset,
            List<double> _segmentsRatio, bool _touchEnds, int _maxOffsets, double _clipperTolerance)
        {
            this.curves = _curves;
            this.leadCurves = _leadCurves;
            this.slot_thickness = _slot_thickness;
            this.segmentsRatio = _segmentsRatio;
            this.touchEnds = _touchEnds;
            this.maxOffsets = _maxOffsets;
            this.clipperTolerance = _clipperTolerance;


            // Example: slot thickness 3 with a unit offset of 1.5 gives max(2, 3) × 3 = 9 between
            // rings. A unit offset of 0.5 still gives 2 × 3 = 6, so rings are never closer than
            // two thicknesses.
            this.lateralOffset = Math.Max(2, _unitlateralOffset * 2.0) * this.slot_thickness;

            lengths = new List<double>();

            int iterator = 0;
            // Ratios alternate between dash and gap, measured in slot thicknesses. Later each dash
            // is thickened by half a thickness on every side with round ends, so it grows by one
            // thickness and each gap shrinks by one. Example: thickness 3 and ratios [4, 2] give
            // dash 12 − 3 = 9 and gap 6 + 3 = 9.
            foreach (double length in segmentsRatio)
            {
                //multiply length by slot_thickness
                double length2 = length * this.slot_thickness;

                //even entries are reduced by slot_thickness, odd entries enlarged by it
                if (iterator % 2 == 0)
                {
                    if (length2 > _slot_thickness)
                    {
                        length2 -= _slot_thickness;
                    }

                    //لا تقل عن التولرانس
                    if (length2 < _clipperTolerance)
                    {
                        length2 = 2 * _clipperTolerance;
                    }
                }
                else
                {
                    length2 += _slot_thickness;
                }

                lengths.Add(length2);
                iterator++;
            }

            //make even count
            if (lengths.Count > 1 && lengths.Count % 2 == 1)
            {
                lengths.Add(lengths[lengths.Count - 1]);
            }

            //calculate total pattern lentth
            double totalPatternLength = lengths.Sum();



            dt_regions = new DataTree<Polyline>();
            dt_regionsOffseted = new DataTree<Polyline>();
            dt_guides = new DataTree<Polyline>();
            dt_slots = new DataTree<Curve>();

            // From here on the tolerance is one hundredth of the slot thickness. The passed-in
            // tolerance only affected the minimum dash length above.
            clipperTolerance = slot_thickness / 100.0;


            // Item1 holds the grouped region polylines that become the branches. Item2[i] is read
            // as the plane for branch i, so it needs an entry for each branch.
            var sorted = PrintTools.SortCurvesToPolyline3D(curves, clipperTolerance, 0.01);

            dt_regions = Tools.ListOfListsToDataTree(sorted.Item1);

            //convert lead curves to polyline
            List<Polyline> _leadCurvesAsPolyline = new List<Polyline>();
            foreach (Curve curve in _leadCurves)
            {
                // Lead curves that fail to convert to a polyline are left out without notice.
                if (Clipper2Rhino.ConvertCurveToPolyline(curve, clipperTolerance, out Polyline pl))
                {
                    _leadCurvesAsPolyline.Add(pl);
                }
            }


            int branchCount = dt_regions.BranchCount;

            List<Polyline>[] branchRegionsOffseted = new List<Polyline>[branchCount];
            List<Curve>[] branchSlots = new List<Curve>[branchCount];
            List<Polyline>[] branchGuides = new List<Polyline>[branchCount];

            // Each branch writes only into its own slot i of the three arrays, and the shared
            // inputs are only read, so no locking is used.
            Parallel.For(0, branchCount, i =>
            {
                List<Polyline> localRegionsOffseted = new List<Polyline>();
                List<Curve> localSlots = new List<Curve>();
                List<Polyline> localGuides = new List<Polyline>();

                // Seeding from the branch index makes each branch's dash starts repeatable
                // regardless of thread scheduling.
                Random rnd1 = new Random(111 + i);

                Plane referencePlane = sorted.Item2[i];

                //offset regions
                var regionsPolylineOffsetResult = Clipper2Rhino.OffsetRegionToPolylines(dt_regions.Branch(i), referencePlane, -slot_thickness / 2.0, clipperTolerance, JoinType.Round);

                localRegionsOffseted.AddRange(regionsPolylineOffsetResult);

                bool foundValidShape = false;
                // Ring 0 uses the raw lead curves, and ring j uses them offset by j ×
                // lateralOffset. Rings before the first hit are skipped, and the loop ends at the
                // first empty ring after a hit. With maxOffsets ≤ 0 there are no guides or slots.
                for (int j = 0; j < maxOffsets; j++)
                {
                    //boolean intersect
                    List<Polyline> plB = new List<Polyline>();
                    if (j == 0)
                    {
                        //first offset should be used as the raw lead curves
                        plB.AddRange(_leadCurvesAsPolyline);
                    }
                    else
                    {
                        //other offsets starts offseting the lead curves
                        double currentOffset = lateralOffset * j;
                        plB.AddRange(Clipper2Rhino.OffsetToPoylines(_leadCurvesAsPolyline, referencePlane, currentOffset, clipperTolerance,
                            JoinType.Round, EndType.Round));
                    }

                    var intersectionRes = Clipper2Rhino.BooleanTrimPolylinesToPolylines(
                               ClipType.Intersection,
                               plB,
                               regionsPolylineOffsetResult,
                               referencePlane,
                               clipperTolerance,
                               FillRule.Positive);

                    List<Polyline> guidesOut = intersectionRes.Item2;

                    //we check for break
                    bool hasValidShape = (guidesOut != null && guidesOut.Count > 0);
                    if (hasValidShape)
                    {
                        foundValidShape = true;
                    }
                    //if in previous iterations a valid shape was found,
                    //and now the shape is broken, dont process anything,
                    //just break the loop
                    else if (foundValidShape)
                    {
                        //for example an L shape, if left is done, the right one should not
                        break;
                    }

                    if (hasValidShape)
                    {
                        foreach (Polyline gCurve in guidesOut)
                        {
                            //check if dashed is possible (no overlaps) and returns dashes if successful
                            //else dash = curve
                            double startPosTolerance = 0;
                            if (totalPatternLength > 0)
                            {
                                // The random start in [0, total) shifts each guide's dash phase,
                                // so neighbouring guides do not line up their gaps.
                                startPosTolerance = rnd1.NextDouble() * totalPatternLength;
                            }

                            // With fewer than two lengths, each guide is thickened whole into a
                            // single continuous slot. touchEnds picks the dashing variant that
                            // enforces end gaps.
                            if (lengths != null && lengths.Count > 1)
                            {
                                List<Polyline> dashed2;
                                if (!touchEnds)
                                {
                                    dashed2 = CurveTools.DashPolylineDirect(gCurve, lengths, startPosTolerance).Item1;
                                }
                                else
                                {
                                    dashed2 = CurveTools.DashPolylineDirectEndGapEnforcement(gCurve, lengths, startPosTolerance).Item1;
                                }
                                // Each dash is thickened by half the slot thickness on both sides
                                // with round ends, which turns it into a closed slot outline.
                                localSlots.AddRange(Clipper2Rhino.OffsetToCurves(dashed2, referencePlane, slot_thickness / 2.0, clipperTolerance,
                                    JoinType.Round, EndType.Round));
                            }
                            else
                            {
                                localSlots.AddRange(Clipper2Rhino.OffsetToCurves(new List<Polyline> { gCurve }, referencePlane, slot_thickness / 2.0, clipperTolerance,
                                    JoinType.Round, EndType.Round));
                            }
                        }
                        localGuides.AddRange(guidesOut);
                    }
                }

                // Save results
                branchRegionsOffseted[i] = localRegionsOffseted;
                branchSlots[i] = localSlots;
                branchGuides[i] = localGuides;
            });

            // Merge results single-threaded
            for (int i = 0; i < branchCount; i++)
            {
                // Merging in index order keeps branch i under path {i}, matching the region tree
                // built from the sorted groups.
                Grasshopper.Kernel.Data.GH_Path path = new Grasshopper.Kernel.Data.GH_Path(i);
                if (branchRegionsOffseted[i] != null)
                {
                    dt_regionsOffseted.AddRange(branchRegionsOffseted[i], path);
                }
                if (branchSlots[i] != null)
                {
                    dt_slots.AddRange(branchSlots[i], path);
                }
                if (branchGuides[i] != null)
                {
                    dt_guides.AddRange(branchGuides[i], path);
                }
            }
        }

        /// <summary>
        /// The getters return the tree objects themselves, so changes a caller makes show up in
        /// later calls.
        /// </summary>
        public DataTree<Polyline> GetRegions()
        {
            return dt_regions;
        }

        public DataTree<Polyline> GetRegionsOffseted()
        {
            return dt_regionsOffseted;
        }

        public DataTree<Polyline> GetGuideCurves()
        {
            return dt_guides;
        }

        public DataTree<Curve> GetSlots()
        {
            return dt_slots;
        }

    }
}
