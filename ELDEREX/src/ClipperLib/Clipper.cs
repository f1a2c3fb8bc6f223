// The project's Clipper-1-style integer point and point-in-polygon test, done by the served Clipper2.
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;

namespace ClipperLib
{
    public struct IntPoint
    {
        public long X;
        public long Y;
        public IntPoint(long x, long y) { X = x; Y = y; }
    }

    public static class Clipper
    {
        /// <summary>
        /// 0 outside, 1 inside, -1 on the boundary.
        /// </summary>
        public static int PointInPolygon(IntPoint pt, List<IntPoint> path)
        {
            switch (Clipper2Lib.Clipper.PointInPolygon(new Point64(pt.X, pt.Y), new Path64(path.Select(p => new Point64(p.X, p.Y)))))
            {
                case PointInPolygonResult.IsInside: return 1;
                case PointInPolygonResult.IsOn: return -1;
                default: return 0;
            }
        }
    }
}
