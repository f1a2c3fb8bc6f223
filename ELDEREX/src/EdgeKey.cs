/*
 * Makes a direction-independent key for an edge between two points. Both ends are snapped to a
 * grid of step tol and then ordered by Point3d comparison, so (p, q) and (q, p) give the same A
 * and B.
 */
using System;
using Rhino.Geometry;

namespace ELDEREX
{
    internal struct EdgeKey
    {
        public readonly Point3d A;
        public readonly Point3d B;

        public EdgeKey(Point3d p1, Point3d p2, double tol)
        {
            var sp1 = SnapPoint(p1, tol);
            var sp2 = SnapPoint(p2, tol);

            // Ordner punkterne, så A altid er "mindst"
            if (sp1.CompareTo(sp2) < 0)
            {
                A = sp1; B = sp2;
            }
            else
            {
                A = sp2; B = sp1;
            }
        }

        /// <summary>
        /// Rounds each coordinate to the nearest multiple of tol; for example, 1.234 with tol 0.01
        /// gives 1.23. Math.Round sends halves to the even multiple.
        /// </summary>
        private static Point3d SnapPoint(Point3d p, double tol)
        {
            double inv = 1.0 / tol;
            return new Point3d(
                Math.Round(p.X * inv) * tol,
                Math.Round(p.Y * inv) * tol,
                Math.Round(p.Z * inv) * tol);
        }

        // Bruger “structural equality”
        public override bool Equals(object obj)
        {
            if (!(obj is EdgeKey)) return false;
            var other = (EdgeKey)obj;
            return A.EpsilonEquals(other.A, 1e-6) &&
                   B.EpsilonEquals(other.B, 1e-6);
        }

        public override int GetHashCode()
        {
            return A.GetHashCode() ^ (B.GetHashCode() * 397);
        }
    }
}
