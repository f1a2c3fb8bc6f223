/*
 * Declares plain data structs: records that pair two curves at an intersection, with a parameter
 * and a distance on each curve and, in the 3D form, a time as well; a seed with three coordinates
 * and a HasValue flag; and a spring with two int ends and a rest length.
 */
namespace ELDEREX
{
    public struct GIntersection
    {
        public int curve_i;
        public double param_i;
        public double dist_i;
        public int curve_j;
        public double param_j;
        public double dist_j;
    }

    internal struct GIntersection3d
    {
        public int curve_i;
        public double param_i;
        public double dist_i;
        public double time_i;
        public int curve_j;
        public double param_j;
        public double dist_j;
        public double time_j;
    }

    public struct SourceSeed
    {
        public double X;
        public double Y;
        public double Z;
        /// <summary>
        /// A default SourceSeed has HasValue false and all three coordinates set to 0.
        /// </summary>
        public bool HasValue;
    }

    public struct Spring
    {
        public int A;
        public int B;
        public double RestLength;
    }
}
