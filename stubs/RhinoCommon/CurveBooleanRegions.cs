// Stand-in for the host's Rhino.Geometry.CurveBooleanRegions: holds the regions that Curve.CreateBooleanRegions finds.
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public class CurveBooleanRegions
    {
        readonly List<Curve[]> _regions;
        internal CurveBooleanRegions(IEnumerable<Curve[]> regions) { _regions = regions?.ToList() ?? new List<Curve[]>(); }
        public int RegionCount => _regions.Count;
        public Curve[] RegionCurves(int regionIndex) { return _regions[regionIndex].Select(c => c.DuplicateCurve()).ToArray(); }
    }
}
