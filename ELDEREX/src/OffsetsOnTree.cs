/*
 * Builds inner offset rings of an ordered contour polygon set at a series of distances and tags
 * each ring with the index of its distance as its level. It then cleans each ring with
 * PrintTools.CleanOffset and collects the results in order. Later, CurvesRegion links neighbouring
 * rings with bridge segments. Cut offsets and bridges are then joined into the output polylines.
 * The constructor must run first, then MakeBridges or MakeBridgesOld, and only then JoinCurves or
 * JoinPolylines, because the join methods read the two lists that the bridge methods assign.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Rhino.Geometry;
using Polyline = Rhino.Geometry.Polyline;
using Point3d = Rhino.Geometry.Point3d;
using Curve = Rhino.Geometry.Curve;

namespace ELDEREX { 
  public class OffsetsOnTree {

    /// <summary>
    /// Each raw offset is paired with the index i of the distance that produced it, so several
    /// polylines share a level when one offset splits into separate loops.
    /// </summary>
    public List<PolylineAndLevel>   lst_offsetsNotCleaned;
    /// <summary>
    /// Entries follow the order of lst_offsetsNotCleaned. Each raw polyline can contribute zero,
    /// one or several cleaned polylines.
    /// </summary>
    public List<PolylineAndLevel>   lst_offsetsCleaned;
    public List<Curve>              lst_pre_spirable_curves;
    public List<Polyline>           lst_spirals_not_connected;

    public bool Log;
    public int Maxiterations;
    protected double OffsetDistance;
    protected double Tolerance;
    public CurvesRegion curvesRegion;

    protected double Factor;

    /// <summary>
    /// Null until a bridge method assigns it, and JoinCurves enumerates it.
    /// </summary>
    public List<Polyline> lst_PolylinesBridges;
    public List<Polyline> lst_PolylinesCuttedOffsets;
    public List<Polyline> lst_PolylinesBridged;

    /// <summary>
    /// Create all the offset curves from the contour for the complete offsettatino on the contour slice
    /// </summary>
    /// <param name="arg_lst_polygonsOrdered"></param>
    /// <param name="arg_offsetDistance"></param>
    /// <param name="arg_tolerance"></param>
    public OffsetsOnTree(List<Polyline> arg_lst_polygonsOrdered, double arg_offsetDistance, double arg_tolerance, bool arg_log, double arg_factor) {
      this.Log = arg_log;
      this.Maxiterations = 50000;
      this.OffsetDistance = arg_offsetDistance;
      this.Tolerance = arg_tolerance;
      this.Factor = arg_factor;

      // The first polygon's bounding-box diagonal sets the scale check. For example, with a
      // diagonal of 100 the step must be at least 0.01, so a step of 0.005 throws.
      BoundingBox bbx = arg_lst_polygonsOrdered[0].BoundingBox;
      if (arg_offsetDistance < bbx.Diagonal.Length/10000) { throw new Exception("OffsetDistance = " + this.OffsetDistance + " too low compared to diagonal=" + bbx.Diagonal.Length + " divided by 10 000"); }
      if (arg_lst_polygonsOrdered[0] == null || arg_lst_polygonsOrdered[0].IsValid == false) { throw new Exception("First curve is null or invalid in the list containing " + arg_lst_polygonsOrdered.Count + " elements !"); }
      // The list of offset distances is derived only from the first polygon and the step; its
      // order fixes the level numbers.
      List<double> lstDist = PrintTools.GetOffsetDistancesForPrinting(arg_lst_polygonsOrdered[0], arg_offsetDistance);

      lst_offsetsNotCleaned = new List<PolylineAndLevel>();
      int nbInvalid =0;
      ParallelOptions parallelOptions = new ParallelOptions() {
        MaxDegreeOfParallelism = Math.Max(1,  Environment.ProcessorCount - 2)
      };

      for (int i = 0; i < lstDist.Count; i++) {
        double distOffset = lstDist[i];

        // offsets are orderer from outer to inner
        List<Polyline> lst_polylines = PrintTools.GetInnerOffsets(arg_lst_polygonsOrdered, distOffset, arg_tolerance);
        if (lst_polylines.Count >= 1) {
          foreach (Polyline pol in lst_polylines) {
            lst_offsetsNotCleaned.Add(new PolylineAndLevel(pol, i));
          }
        } else {
          // The counter is never reset, so the loop stops at the fourth empty distance in total,
          // not the fourth in a row.
          nbInvalid += 1;
          if (nbInvalid >= 4) { break; }  // 4 empty offsets : end the offsetting process
        }
      }

      #region Cleaning
      lst_offsetsCleaned = new List<PolylineAndLevel>();
      // The array is indexed like the raw list, so cleaned results keep their outer-to-inner order
      // when they are merged afterwards.
      List<PolylineAndLevel>[] tab_lst_polylines = new List<PolylineAndLevel>[lst_offsetsNotCleaned.Count];
      for (int i = 0; i < lst_offsetsNotCleaned.Count; i++) {
        tab_lst_polylines[i] = PrintTools.CleanOffset(lst_offsetsNotCleaned[i], OffsetDistance, Tolerance, Factor);
      }

      for (int i = 0; i < tab_lst_polylines.Length; i++) {
        // Null or empty cleaning results are skipped, which removes that raw offset from the
        // cleaned list.
        if(tab_lst_polylines[i] !=null && tab_lst_polylines[i].Count>0) {
          foreach (PolylineAndLevel pal in tab_lst_polylines[i]) {
            lst_offsetsCleaned.Add(pal);  // lst_offsetsCleaned may become the sum of the differents offsets after a cleaning process of a single offset polyline
          }
        }
      }
      #endregion

    }

    /// <summary>
    /// Create all the offset curves from the contour for the complete offsetting on the contour slice
    /// </summary>
    /// <param name="arg_lst_polygonsOrdered"></param>
    /// <param name="arg_offsetStep"></param>
    /// <param name="arg_maxOffsetDistance"></param>
    /// <param name="arg_tolerance"></param>
    /// 
    public OffsetsOnTree(List<Polyline> arg_lst_polygonsOrdered, double arg_offsetStep, double arg_maxOffsetDistance, double arg_tolerance, bool arg_log, double arg_factor, bool parallel) {
      this.Log = arg_log;
      this.Maxiterations = 50000;
      this.OffsetDistance = arg_offsetStep;
      this.Tolerance = arg_tolerance;
      this.Factor = arg_factor;

      BoundingBox bbx = arg_lst_polygonsOrdered[0].BoundingBox;
      if (arg_offsetStep < bbx.Diagonal.Length / 10000) { throw new Exception("OffsetDistance = " + this.OffsetDistance + " too low compared to diagonal=" + bbx.Diagonal.Length + " divided by 10 000"); }
      if (arg_lst_polygonsOrdered[0] == null || arg_lst_polygonsOrdered[0].IsValid == false) { throw new Exception("First curve is null or invalid in the lis containing " + arg_lst_polygonsOrdered.Count + " elements !"); }
      List<double> lstDist = PrintTools.GetOffsetDistancesForPrinting(arg_lst_polygonsOrdered[0], arg_offsetStep, arg_maxOffsetDistance);

      lst_offsetsNotCleaned = new List<PolylineAndLevel>();
      int nbInvalid = 0;
      // Leaves two cores free but never drops below one thread. For example, 8 processors give 6
      // threads and 2 processors give 1.
      ParallelOptions parallelOptions = new ParallelOptions() {
        MaxDegreeOfParallelism = Math.Max(1, Environment.ProcessorCount - 2)
      };


      for (int i = 0; i < lstDist.Count; i++) {
        double distOffset = lstDist[i];

        // offsets are orderer from outer to inner
        List<Polyline> lst_polylines = PrintTools.GetInnerOffsets(arg_lst_polygonsOrdered, distOffset, arg_tolerance);
        if (lst_polylines.Count >= 1) {
          foreach (Polyline lst_polyline in lst_polylines) {
            lst_offsetsNotCleaned.Add(new PolylineAndLevel(lst_polyline, i));
          }
        } else {
          nbInvalid += 1;
          if (nbInvalid >= 4) { break; }  // 4 empty offsets : end the offsetting process
        }
      }

      #region Cleaning
      lst_offsetsCleaned = new List<PolylineAndLevel>();
      List<PolylineAndLevel>[] tab_lst_polylines = new List<PolylineAndLevel>[lst_offsetsNotCleaned.Count];
      if (parallel) {
        // Each iteration writes only its own array slot, so no locking is needed. The sequential
        // merge below keeps the original order whatever the thread scheduling.
        Parallel.For(0, lst_offsetsNotCleaned.Count, parallelOptions, (i) => {
          tab_lst_polylines[i] = PrintTools.CleanOffset(lst_offsetsNotCleaned[i], OffsetDistance, Tolerance, Factor);
        });
      } else {
        for (int i = 0; i < lst_offsetsNotCleaned.Count; i++) {
          tab_lst_polylines[i] = PrintTools.CleanOffset(lst_offsetsNotCleaned[i], OffsetDistance, Tolerance, Factor);
        }
      }

      for (int i = 0; i < tab_lst_polylines.Length; i++) {
        if (tab_lst_polylines[i] != null && tab_lst_polylines[i].Count > 0) {
          foreach (PolylineAndLevel pal in tab_lst_polylines[i]) {
            lst_offsetsCleaned.Add(pal);  // lst_offsetsCleaned may become the sum of the differents offsets after a cleaning process of a single offset polyline
          }
        }
      }
      #endregion

    }

    /// <summary>
    /// Replaces curvesRegion with one built from the cleaned offsets, then makes bridges with the
    /// subdivision settings. The cut offsets are read from the same region after the bridges are
    /// made.
    /// </summary>
    public void MakeBridgesOld(double offsetDistance, double maxFactorSearchDistance, double minDistanceFactor, double arg_numberOfSubInterval, bool arg_limitMaxNumberOfSubdivision, int arg_maxNumberOfSubdivision) {
      this.curvesRegion = new CurvesRegion( this.lst_offsetsCleaned, offsetDistance, maxFactorSearchDistance, this.Tolerance, Log);

      this.lst_PolylinesBridges =  this.curvesRegion.MakeBridgesCurves( minDistanceFactor, arg_numberOfSubInterval, arg_limitMaxNumberOfSubdivision, arg_maxNumberOfSubdivision);
      this.lst_PolylinesCuttedOffsets = this.curvesRegion.GetCuttedOffsets();
    }

    /// <summary>
    /// Replaces curvesRegion with one that also takes a bridge width, and makes the bridges with
    /// the point-based method. Either bridge method overwrites the results of an earlier call.
    /// </summary>
    public void MakeBridges(double offsetDistance, double bridgeWidth, double maxFactorSearchDistance) {
      this.curvesRegion = new CurvesRegion(this.lst_offsetsCleaned, offsetDistance, bridgeWidth, maxFactorSearchDistance, this.Tolerance, Log);

      this.lst_PolylinesBridges = this.curvesRegion.MakeBridgesCurvesPoint();
      this.lst_PolylinesCuttedOffsets = this.curvesRegion.GetCuttedOffsets();
    }

    #region join
    /// <summary>
    /// Converts every valid polyline to a curve, cut offsets first and bridges second. Rhino's
    /// Curve.JoinCurves then merges curves whose ends meet. Both lists must already be set by a
    /// bridge method.
    /// </summary>
    public Curve[] JoinCurves() {
      List<Curve> lstCurve = new List<Curve>();

      foreach (Polyline polyline in this.lst_PolylinesCuttedOffsets) {
        if (polyline.IsValid) {
          lstCurve.Add(polyline.ToPolylineCurve());
        }
      }
      foreach (Polyline polyline in this.lst_PolylinesBridges) {
        if (polyline.IsValid) {
          lstCurve.Add(polyline.ToPolylineCurve());
        }
      }

      return Curve.JoinCurves(lstCurve);
    }

    /// <summary>
    /// Join the reduced cutted offsets curves and the reduced bridges curves
    /// </summary>
    /// <param name="tolerance"></param>
    /// <returns></returns>
    public List<Polyline> JoinPolylines(double tolerance) {
      Curve[] param_lst_curve = this.JoinCurves();

      List<Polyline> lst_polylines = new List<Polyline>();

      foreach (Curve crv in param_lst_curve) {
        // Joined curves that cannot be read as a single polyline are dropped.
        if (crv.TryGetPolyline(out Polyline polyline)) {
          // The threshold is the offset step. For example, with a step of 0.4 a joined polyline of
          // total length 0.3 is discarded.
          if (polyline.Length > this.OffsetDistance) {  //this if to avoid tiny polylines with only 2 points
            // Segments are simplified within the given tolerance before the polyline is kept.
            polyline.ReduceSegments(tolerance);
            lst_polylines.Add(polyline);
          }
        }
      }

      // The returned list replaces the joined result, so callers receive whatever the licence
      // singleton hands back.
      lst_polylines = SingletonLicence.Instance.ApplyLicenceToListOfPolylines(lst_polylines, 1);  // 1 rule to break

      return lst_polylines;
    }
    #endregion
  }
}
