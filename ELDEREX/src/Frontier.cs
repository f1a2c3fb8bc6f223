/*
 * Groups curves that share one Rhino.IndexPair and lays out rivet frames along them. Each added
 * curve is stored as a duplicate, and GetCurves joins the stored pieces again on every call.
 * GetRivetsPlanes walks those joined curves and spaces points by arc length. At each point it
 * takes the tangent from the curve and the normal from a mesh. GetLinesToRivets and
 * GetPointsToRivets reduce the same planes to a line or a point, so all three outputs share one
 * spacing and skip the same points.
 */
using System;
using System.Collections.Generic;

namespace ELDEREX
{
    public class Frontier
    {
        /// <summary>
        /// Key of the frontier, and the only thing IsSameFrontier compares.
        /// </summary>
        public Rhino.IndexPair indexPair;
        /// <summary>
        /// Pieces are kept separate here and are joined only when read through GetCurves.
        /// </summary>
        private List<Rhino.Geometry.Curve> lst_curves;

        public Frontier(Rhino.IndexPair arg_indexPair)
        {
            indexPair = arg_indexPair;
            lst_curves = new List<Rhino.Geometry.Curve>();
        }

        public Frontier(Rhino.IndexPair arg_indexPair, Rhino.Geometry.Curve arg_curve)
        {
            indexPair = arg_indexPair;
            lst_curves = new List<Rhino.Geometry.Curve>();
            // A duplicate is stored, so later changes to the caller's curve do not reach this
            // frontier.
            lst_curves.Add(arg_curve.DuplicateCurve());
        }


        /// <summary>
        /// Example: length 100, distanceFromEnd 10, minDistance 25 gives effectiveLength 80,
        /// floor(80/25)+1 = 4 points at 10, 36.67, 63.33 and 90. The actual gap of 26.67 is never
        /// below minDistance.
        /// </summary>
        public List<Rhino.Geometry.Plane> GetRivetsPlanes(Rhino.Geometry.Mesh meshForNormals, double arg_distanceFromEnd, double arg_minDistanceBetweenPoints)
        {
            List<Rhino.Geometry.Plane> ret_lst_planes = new List<Rhino.Geometry.Plane>();


            foreach (Rhino.Geometry.Curve curve in this.GetCurves())
            {
                double curveLength = curve.GetLength();
                // This is clamped at zero when the two end margins overlap, and that case then
                // gives a single point.
                double effectiveLength = Math.Max(0, curveLength - (2 * arg_distanceFromEnd));
                int numberOfPoints = (int)Math.Floor(effectiveLength / arg_minDistanceBetweenPoints) + 1;

                double paramInterval;

                if (numberOfPoints > 1)
                {
                    for (int i = 0; i < numberOfPoints; i++)
                    {
                        // The first point lands at distanceFromEnd and the last at curveLength
                        // minus distanceFromEnd.
                        double distanceAlongCurve = arg_distanceFromEnd + (i * effectiveLength) / (numberOfPoints - 1);
                        Rhino.Geometry.Point3d point = curve.PointAtLength(distanceAlongCurve);
                        // The arc length is turned into a curve parameter, so the tangent is taken
                        // at the same spot as the point.
                        curve.NormalizedLengthParameter(distanceAlongCurve / curveLength, out paramInterval);
                        Rhino.Geometry.Vector3d tangent = curve.TangentAt(paramInterval);
                        // The search radius is limited to minDistance; if no mesh point lies that
                        // close, this rivet is dropped and no plane is added.
                        Rhino.Geometry.MeshPoint meshPointOnSurface = meshForNormals.ClosestMeshPoint(point, arg_minDistanceBetweenPoints);
                        if (meshPointOnSurface == null) continue;
                        Rhino.Geometry.Vector3d normalAtPoint = meshForNormals.NormalAt(meshPointOnSurface);
                        // The plane's X axis follows the curve tangent and its Y direction is
                        // taken from the mesh normal.
                        ret_lst_planes.Add(new Rhino.Geometry.Plane(point, tangent, normalAtPoint));
                    }
                }
                else if (numberOfPoints == 1 && curveLength >= arg_distanceFromEnd)
                {
                    Rhino.Geometry.Point3d point = curve.PointAtLength(curveLength / 2);
                    curve.NormalizedLengthParameter(0.5, out paramInterval);
                    Rhino.Geometry.Vector3d tangent = curve.TangentAt(paramInterval);
                    Rhino.Geometry.MeshPoint meshPointOnSurface = meshForNormals.ClosestMeshPoint(point, arg_minDistanceBetweenPoints);
                    // Here continue moves on to the next curve, because this branch yields at most
                    // one plane.
                    if (meshPointOnSurface == null) continue;
                    Rhino.Geometry.Vector3d normalAtPoint = meshForNormals.NormalAt(meshPointOnSurface);
                    ret_lst_planes.Add(new Rhino.Geometry.Plane(point, tangent, normalAtPoint));
                }
            }

            return ret_lst_planes;
        }

        public List<Rhino.Geometry.Line> GetLinesToRivets(Rhino.Geometry.Mesh meshForNormals, double arg_distanceFromEnd, double arg_minDistanceBetweenPoints)
        {
            List<Rhino.Geometry.Line> ret_lines = new List<Rhino.Geometry.Line>();

            foreach (Rhino.Geometry.Plane plane in GetRivetsPlanes(meshForNormals, arg_distanceFromEnd, arg_minDistanceBetweenPoints))
            {
                // The line runs from the rivet origin along the plane's Y axis.
                ret_lines.Add(new Rhino.Geometry.Line(plane.Origin, plane.Origin + plane.YAxis));
            }
            return ret_lines;
        }

        public List<Rhino.Geometry.Point3d> GetPointsToRivets(Rhino.Geometry.Mesh meshforNormals, double arg_distanceFromEnd, double arg_minDistanceBetweenPoints)
        {
            List<Rhino.Geometry.Point3d> ret_lst_points = new List<Rhino.Geometry.Point3d>();

            foreach (Rhino.Geometry.Plane plane in GetRivetsPlanes(meshforNormals, arg_distanceFromEnd, arg_minDistanceBetweenPoints))
            {
                ret_lst_points.Add(plane.Origin);
            }

            return ret_lst_points;
        }

        public Rhino.IndexPair GetIndexPair()
        {
            return indexPair;
        }

        public bool IsSameFrontier(Frontier arg_frontier)
        {
            // Only the index pairs are compared, not the curves.
            return (arg_frontier.GetIndexPair().Equals(indexPair));
        }

        public void AddCurve(Rhino.Geometry.Curve arg_curve)
        {
            lst_curves.Add(arg_curve.DuplicateCurve());
        }

        public Rhino.Geometry.Curve[] GetCurves()
        {
            // Joining runs on every call, and pieces that meet end to end come back as one curve,
            // so the count can be lower than the number of added curves.
            return Rhino.Geometry.Curve.JoinCurves(lst_curves);
        }
    }

}
