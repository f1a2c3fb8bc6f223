using System.Collections.Generic;
using Rhino.Geometry;

namespace ELDEREX
{
    /// <summary>
    /// Graph candidate restricted to connecting only entirely valid, un-disconnected planar regions.
    /// </summary>
    public class RegionDowelCandidate
    {
        public int Id { get; set; }
        public int PointIndex { get; set; }                         // index in candidatePoints grid
        public Point3d BasePoint { get; set; }                      // point on the first layer (StartLayer)
        public int StartLayer { get; set; }                         // lower interface/layer index
        public int EndLayer { get; set; }                           // upper interface/layer index
        /// <summary>
        /// Keys are layer indices. The region and point entries are expected to cover StartLayer
        /// through EndLayer.
        /// </summary>
        public Dictionary<int, RegionCurves> RegionsPerLayer { get; set; } = new Dictionary<int, RegionCurves>();
        public Dictionary<int, Point3d> LayerPoints { get; set; } = new Dictionary<int, Point3d>();
        public int SpanLength => EndLayer - StartLayer + 1;

        /// <summary>
        /// Checks if this candidate dowel targets exactly the given planar region on layer layerIndex.
        /// </summary>
        public bool ConnectsRegion(int layerIndex, RegionCurves region)
        {
            // Regions match by reference, not by shape, so the caller must pass the same
            // RegionCurves instance stored for that layer.
            return RegionsPerLayer.TryGetValue(layerIndex, out var cr) && ReferenceEquals(cr, region);
        }
    }
}
