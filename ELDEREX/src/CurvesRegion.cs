using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino;
using System;

namespace ELDEREX
{

    /// <summary>
    /// Each region owns one closed contour, oriented counter-clockwise, and the regions nested near
    /// it as children, so the whole set forms a tree rooted at the largest contour.
    /// </summary>
    public class CurvesRegion
    {
        // Level 0 is represented by ParentRegion = null
        protected CurvesRegion ParentRegion;

        // List of region that are inside this region 
        protected List<CurvesRegion> LstChildsRegions;

        protected double OffsetDistance;

        // the polyline contaning all edges of the surface
        protected Polyline polyline;

        // List of all openings, used when printing and cutting path where there is supports
        protected List<Interval> lst_openingsInterval;

        protected double Tolerance;

        // Niveaux zero: La region qui se trouve tout en dehors de la region
        // nieveau plus
        protected int Level;

        // security for the recursivité
        protected int Maxiterations;

        /// <summary>
        /// toggle if the user want a debug message to be printed in the grasshopper component
        /// </summary>
        protected bool Log;

        /// <summary>
        /// Index of the TabLstAllPolylines
        /// </summary>
        public int OffsetIndex;

        // when this object is constructed, it is used to store its minimal distance 
        // between itself and its direct parent. It will probabely never be use...
        public double MinDistanceToParent;

        public double BridgeWidth;

        public double SearchDistance;

        /// <summary>
        /// table contaning the nearest points between contours
        /// </summary>
        private Point3d[,] tab_nearest_point_I_J;

        /// <summary>
        /// Constructor of the mother of all polygons, that will then call all the constructor from the children
        /// </summary>
        /// <param name="arg_lst_offsets">List of all polylines whith all the contours </param>
        /// <param name="arg_offsetDistance">Distance (mesure en mm) entre les differents contours </param>
        /// <param name="arg_tolerance">Niveau de tolerance, si a 0.1 alors il y a 0.01 a 0.11mm d'ecart</param>
        /// <param name="arg_log">Mettre a True les logs si vous voulez voir des messages dans les composants</param>

        public CurvesRegion(List<PolylineAndLevel> arg_lst_offsets, double arg_offsetDistance,
           double arg_BridgeWidth, double arg_SearchDistance,
           double arg_tolerance, bool arg_log)
        {
            // there is no parent cause it is the level zero
            ParentRegion = null;

            LstChildsRegions = new List<CurvesRegion>();
            lst_openingsInterval = new List<Interval>();

            OffsetDistance = arg_offsetDistance;

            BridgeWidth = arg_BridgeWidth;
            SearchDistance = arg_SearchDistance;

            Tolerance = arg_tolerance;

            Maxiterations = 500;
            Log = arg_log;

            MinDistanceToParent = 0;

            // get the table of boolean with all polylines is curve near form
            PrintTools.AreCurvesCloseFromEachOther(arg_lst_offsets, SearchDistance,
                                                    out double[,] tab_min_distance_I_J, out bool[,] tab_is_J_near_I, out tab_nearest_point_I_J);
            // Shared flags for the whole tree; a contour marked used is never turned into a second
            // region, so each contour belongs to at most one node.
            bool[] tab_IsCurveUsed = new bool[arg_lst_offsets.Count];

            int indexOfBiggestPolyline = PrintTools.GetIndexOfBiggestPolyline(arg_lst_offsets);

            // A negative index is treated as "no biggest found" and falls back to the first
            // contour; with an empty list the guard below then skips all construction.
            if (indexOfBiggestPolyline < 0)
            {
                indexOfBiggestPolyline = 0;
            }

            // Level is still zero here, so the first test only guards against Maxiterations being
            // set to zero or less; the count test makes an empty offset list leave polyline null
            // and give no children.
            if (Level < Maxiterations && (arg_lst_offsets.Count > indexOfBiggestPolyline))
            {
                polyline = PrintTools.OrientCounterClockwise(arg_lst_offsets[indexOfBiggestPolyline].Polyline);
                tab_IsCurveUsed[indexOfBiggestPolyline] = true;
                OffsetIndex = indexOfBiggestPolyline;

                // iteration 
                List<Int32> outsideCurvesIndex = PrintTools.GetAllPolygonsThatAreNearAPolygon(indexOfBiggestPolyline, tab_is_J_near_I, tab_IsCurveUsed);
                // The used flag is checked again inside the loop because a child built earlier in
                // the same loop may already have claimed later indices through its own recursion.
                foreach (Int32 i in outsideCurvesIndex)
                {
                    if (!tab_IsCurveUsed[i])
                    {
                        new CurvesRegion(this, i, arg_lst_offsets,
                                                    tab_is_J_near_I, tab_min_distance_I_J, tab_IsCurveUsed, tab_nearest_point_I_J);
                    }
                }
            }
        }

        /// <summary>
        /// Shortcut overload: bridge width equals the offset distance and the search distance is
        /// the factor times it, e.g. 2 mm offset with factor 1.5 gives a 3 mm search distance.
        /// </summary>
        public CurvesRegion(List<PolylineAndLevel> arg_lst_offsets, double arg_offsetDistance,
            double arg_maxFactorSearchDistance, double arg_tolerance, bool arg_log) : this
            (arg_lst_offsets, arg_offsetDistance, arg_offsetDistance, arg_maxFactorSearchDistance * arg_offsetDistance, arg_tolerance, arg_log)
        {
 
        }


        /// <summary>
        /// Constructeur utilisé par tous les enfants, ils prennent le parametre ParentRegion.
        /// </summary>
        /// <param name="arg_parent"></param>
        /// <param name="arg_outsideCurvesIndex"></param>
        /// <param name="arg_lst_offsets"></param>
        /// <param name="arg_tab_is_J_near_I"></param>
        /// <param name="arg_tab_min_distance_I_J"></param>
        /// <param name="arg_tab_IsCurveUsed"></param>
        protected CurvesRegion(CurvesRegion arg_parent, int arg_outsideCurvesIndex, List<PolylineAndLevel> arg_lst_offsets,
                    bool[,] arg_tab_is_J_near_I, double[,] arg_tab_min_distance_I_J, bool[] arg_tab_IsCurveUsed, Point3d[,] arg_tab_nearest_point_I_J)
        {
            ParentRegion = arg_parent;
            // The child registers itself with its parent before recursing, so the tree is complete
            // as soon as the root constructor returns and the new expression needs no stored
            // result.
            ParentRegion.LstChildsRegions.Add(this);
            LstChildsRegions = new List<CurvesRegion>();
            lst_openingsInterval = new List<Interval>();
            OffsetDistance = ParentRegion.OffsetDistance;

            BridgeWidth = ParentRegion.BridgeWidth;
            SearchDistance = ParentRegion.SearchDistance;

            Tolerance = ParentRegion.Tolerance;
            Log = ParentRegion.Log;

            Level = ParentRegion.Level + 1;
            Maxiterations = ParentRegion.Maxiterations;
            Log = ParentRegion.Log;

            OffsetIndex = arg_outsideCurvesIndex;

            polyline = PrintTools.OrientCounterClockwise(arg_lst_offsets[arg_outsideCurvesIndex].Polyline);

            // The table is indexed by this contour first and the parent second; the pair must
            // match the order used when the table was filled.
            MinDistanceToParent = arg_tab_min_distance_I_J[OffsetIndex, ParentRegion.OffsetIndex];

            tab_nearest_point_I_J = arg_tab_nearest_point_I_J;

            // The depth guard caps recursion at Maxiterations levels; a region at that depth is
            // not marked used itself and gets no children.
            if (Level < Maxiterations)
            {
                // Marking happens before the neighbour search so this contour is not returned as
                // its own neighbour or revisited through a child.
                arg_tab_IsCurveUsed[arg_outsideCurvesIndex] = true;

                // iteration 
                List<Int32> outsideCurvesIndex = PrintTools.GetAllPolygonsThatAreNearAPolygon(arg_outsideCurvesIndex, arg_tab_is_J_near_I, arg_tab_IsCurveUsed);

                foreach (Int32 i in outsideCurvesIndex)
                {
                    if (!arg_tab_IsCurveUsed[i])
                    {
                        new CurvesRegion(this, i, arg_lst_offsets,
                                                arg_tab_is_J_near_I, arg_tab_min_distance_I_J, arg_tab_IsCurveUsed, arg_tab_nearest_point_I_J);
                    }
                }
            }
        }


        /// <summary>
        /// Retourne a plate une liste de tous polylines contenus dans cette region
        /// </summary>
        /// <returns></returns>
        public List<Polyline> GetAllOffsets(double arg_factor)
        {
            List<Polyline> result = new List<Polyline>();

            Polyline poly = polyline.Duplicate();
            // Each level is lifted by factor times level on Z, e.g. factor 5 at level 3 moves the
            // copy up 15; a factor of zero keeps all contours flat.
            poly.Transform(Transform.Translation(Vector3d.ZAxis * arg_factor * Level));
            result.Add(poly);

            foreach (CurvesRegion i in LstChildsRegions)
            {
                result.AddRange(i.GetAllOffsets(arg_factor));
            }

            return result;
        }


        /// <summary>
        /// Retourne les polylines, resultat de la decoupe des polylines avec les Interval, donc en evitant de percuter les supports
        /// </summary>
        public List<Polyline> GetCuttedOffsets()
        {
            List<Polyline> result = new List<Polyline>();

            // Splitting uses one hundredth of the offset distance, e.g. 0.02 for an offset of 2,
            // as the tolerance passed to the split.
            result.AddRange(PrintTools.SplitPolylineAtInterval(polyline, lst_openingsInterval, OffsetDistance / 100));

            foreach (CurvesRegion i in LstChildsRegions)
            {
                result.AddRange(i.GetCuttedOffsets());
            }

            return result;
        }


        /// <summary>
        /// create bridge between all offset to support the next offset when planpacking
        /// </summary>
        public List<Polyline> MakeBridgesCurvesPoint()
        {
            List<Polyline> result = new List<Polyline>();

            // The bridge extension length is forty offset distances, e.g. 80 for an offset of 2.
            double ext = OffsetDistance * 40;
            double outputHalfWidth = BridgeWidth / 2;

            foreach (CurvesRegion i in LstChildsRegions)
            {
                
                result.AddRange(PrintTools.BridgeTwoClosedPolylinesPoint(polyline, lst_openingsInterval,
                            tab_nearest_point_I_J[OffsetIndex, i.OffsetIndex],
                            i.polyline,
                            BridgeWidth,
                            ext,                    // ext
                            outputHalfWidth,        // check stop printing 
                            out List<Interval> openingsInterval1,
                            out List<Interval> openingsInterval2));

                // Openings are appended on both the parent and child contours, so the bridges must
                // be built before GetCuttedOffsets is called or the cuts see no gaps.
                lst_openingsInterval.AddRange(openingsInterval1);
                i.lst_openingsInterval.AddRange(openingsInterval2);
                   
                // Recursion runs after the parent-child bridge, so a child's own openings from its
                // parent are already recorded when it bridges its children.
                result.AddRange(i.MakeBridgesCurvesPoint());
            }

            return result;
        }

        /// <summary>
        /// create bridge between all offset to support the next offset when planpacking
        /// </summary>
        public List<Polyline> MakeBridgesCurves(double arg_min_distance_between_curves_factor,
            double arg_numberOfSubInterval, bool arg_limitMaxNumberOfSubdivision, int arg_maxNumberOfSubdivision)
        {
            List<Polyline> result = new List<Polyline>();

            foreach (CurvesRegion i in LstChildsRegions)
            {
                result.AddRange(PrintTools.BridgeTwoClosedPolylines_3(polyline, lst_openingsInterval,
                            i.polyline,

                            OffsetDistance,
                            SearchDistance,
                            arg_numberOfSubInterval,
                            arg_limitMaxNumberOfSubdivision,
                            arg_maxNumberOfSubdivision,

                            out List<Interval> openingsInterval1,
                            out List<Interval> openingsInterval2));

                // Same rule as the point variant: both contours receive the gap intervals created
                // by this bridge, and calling this twice adds the openings twice.
                lst_openingsInterval.AddRange(openingsInterval1);
                i.lst_openingsInterval.AddRange(openingsInterval2);

                result.AddRange(i.MakeBridgesCurves(arg_min_distance_between_curves_factor,
                    arg_numberOfSubInterval, arg_limitMaxNumberOfSubdivision, arg_maxNumberOfSubdivision));
            }

            return result;
        }
    }
}
