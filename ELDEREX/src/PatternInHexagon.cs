namespace ELDEREX
{
    using System.Collections.Generic;
    using System.Linq;
    using System;
    using Rhino;
    using Rhino.Geometry;
    using Clipper2Lib;

    /// <summary>
    /// This class is used to create a pattern in a hexagon.
    /// This is a 2D pattern. Each point of the hexagon plane will be countoured by the pattern.
    /// The pattern is created by the function CubesInHexagon.
    /// It is composed of almost parallels lines, following a nice gradient; with curvatures at the end to connect the hexagon borders.
    /// </summary>
    public static class PatternInHexagon
    {
        /// <summary>
        /// The main function.
        /// Returns (Output1, Output2):
        /// Output1 = the contour of the pattern
        /// Output2 = the same witch some thickness (as booleans 2D)
        /// </summary>
        /// <param name="hexagonPolyline">The hexagon as a polyline</param>
        /// <param name="nDivisions">The number of division</param>
        /// <param name="dist">Used to compute number of the that will fit in the polygon</param>
        /// <returns>Return a pair of list of curves (Output 1, Output 2)</returns>
        public static (List<Curve> Output1, List<Curve> Output2) CubesInHexagon(Polyline hexagonPolyline, int nDivisions, double dist, double mainPolygonOffset, double branchWidth, double toleranceClipper)
        {
            // The plane is taken from the original outline, not the offset one, so the thickening
            // below is oriented by the input polygon.
            var plane = hexagonPolyline.GetOrientedPlaneFromClosedPolyline();
            // The outline is offset per corner before patterning; the clipper tolerance is scaled
            // down by 100 both for that offset and for the inner trimming, so those steps stay
            // much finer than the final thickening.
            var resultat = PatternInHexagon.CubesInHexagon(
                CurveTools.OffsetLoosePolygonPerCorner(hexagonPolyline, mainPolygonOffset, toleranceClipper / 100),
                nDivisions: nDivisions,
                dist: dist,
                toleranceClipper / 100);


            // Fill lines come first and ring outlines after, so both kinds are thickened together
            // in a single offset.
            var combinedCurves_A = new List<Curve>();
            combinedCurves_A.AddRange(resultat.Output2);
            combinedCurves_A.AddRange(resultat.Output1);

           // Half the branch width is used as delta because the offset grows each side of a line,
           // giving a total stroke of branchWidth; Abs keeps a negative width from shrinking
           // instead.
           var Output2 = Clipper2Rhino.OffsetToCurves(combinedCurves_A.ConvertCurvesToPolyline(toleranceClipper), plane,
                offset: Math.Abs(branchWidth / 2), tolerance: toleranceClipper, closedFilletType: JoinType.Round, EndType.Round);

            return (combinedCurves_A, Output2);
        }

        /// <summary>
        /// The main function.
        /// Returns (Output1, Output2):
        /// Output1 = the contour of the pattern
        /// Output2 = the same witch some thickness (the lines inside the polygon)
        /// </summary>
        /// <param name="hexagonPolyline">The hexagon as a polyline</param>
        /// <param name="nDivisions">The number of division</param>
        /// <param name="dist">Used to compute number of the that will fit in the polygon</param>
        /// <returns>Return a pair of list of curves (Output 1, Output 2)</returns>
        public static (List<Curve> Output1, List<Curve> Output2) CubesInHexagon(Polyline hexagonPolyline, int nDivisions, double dist, double tolerance = .01)
        {
            // A closed polyline repeats its first point at the end, so the vertex count is Count -
            // 1; for a closed hexagon that is 6.
            int n = hexagonPolyline.Count - 1;

            // compute center of hexagon
            var center = Point3d.Origin;
            // The closing duplicate is skipped so the first vertex is not weighted twice in the
            // average.
            for (int i = 0; i < hexagonPolyline.Count - 1; i++)
            {
                center += hexagonPolyline[i];
            }
            center *= (1.0 / n);

            // we also need the orthonormal plane
            var plane = hexagonPolyline.FitPlane();

            // compute division points
            var pts_totaux = new List<Point3d>();
            // allptsgen[i] holds the i-th ring of n points, shrinking from the outline (i = 0) to
            // the centre (i = nDivisions - 1).
            var allptsgen = new List<List<Point3d>>(); // a division / a n-gone
            // nDivisions must be at least 2: with 1 the divisor nDivisions - 1 is zero and the
            // points become NaN. With 3 rings the factors are 0, 0.5 and 1, so the last ring
            // collapses onto the centre.
            for (int i = 0; i < nDivisions; i++)
            {
                var pts = new List<Point3d>(); // n-gone new vertices
                for (int j = 0; j < n; j++)
                {
                    // vector A --> center
                    var v = center - hexagonPolyline[j];
                    // division point
                    var ptgen = hexagonPolyline[j] + (v * i / (nDivisions - 1));
                    // set results
                    pts.Add(ptgen);
                    pts_totaux.Add(ptgen);
                }
                allptsgen.Add(pts);
            }


            // De Casteljau's Algorithm a.k.a "filling the sides quads with lines"
            // Then creation of a new quad from middles of previous division and make
            // a call to DiminishingDistanceCurves for fancy curves.
            int currentindex = 0;
            var all_quads = new List<Polyline>();
            var quads_works_too = new List<Curve>();

            // Each pair of neighbouring rings is joined by bands; the last ring has no inner
            // neighbour, hence nDivisions - 1.
            for (int i = 0; i < nDivisions - 1; i++)
            {
                // Stepping by 2 takes three consecutive vertices per band, so an odd n would leave
                // the last band wrapping past the start and overlapping the first.
                for (int j = 0; j < n; j = j + 2) // we're sure that n is even
                {
                    var tmppts = new List<Point3d>();
                    // indexes
                    var idx_0 = (currentindex + j + 0) % n;
                    var idx_1 = (currentindex + j + 1) % n;
                    var idx_2 = (currentindex + j + 2) % n;

                    // The band runs three outer points forward, then the same three inner points
                    // backward, and back to its start, forming a closed six-point outline whose
                    // pl[0], pl[1], pl[2] are the outer corner triple used by the line filling.
                    tmppts.Add(allptsgen[i][idx_0]);
                    tmppts.Add(allptsgen[i][idx_1]);
                    tmppts.Add(allptsgen[i][idx_2]);


                    tmppts.Add(allptsgen[i + 1][idx_2]);
                    tmppts.Add(allptsgen[i + 1][idx_1]);
                    tmppts.Add(allptsgen[i + 1][idx_0]);

                    tmppts.Add(allptsgen[i][idx_0]);

                    // Those lines creates the geometry to be filled.
                    all_quads.Add(new Polyline(tmppts));
                    quads_works_too.Add(new Polyline(tmppts).ToPolylineCurve());

                }
                // Shifting the start by one vertex per ring rotates the band pattern, so the line
                // directions alternate from one ring to the next.
                currentindex += 1;
            }



            // Now we fill the geometry
            var final_curves = new List<Curve>();

            foreach (var i in all_quads)
            {
                // Each band gets its own parallel lines, spaced from the length of its first edge.
                final_curves.AddRange(LinesInsidePolygonDistance(i, plane, dist, tolerance: tolerance));
            }

            return (quads_works_too, final_curves);
        }


        /// <summary>
        /// This function fills the polygon with a given number of parallel lines,
        /// trimmed to the polygon region.
        /// </summary>
        public static List<Curve> LinesInsidePolygon(Polyline pl, int divisions, double tolerance)
        {
            var lines = new List<Curve>();

            // Lines start along edge pl[1]→pl[0] and run parallel to edge pl[1]→pl[2]; the polygon
            // needs at least three points.
            var vec1 = pl[0] - pl[1];
            var vec2 = pl[2] - pl[1];
            var origin = pl[1];


            // divisions + 1 lines are drawn so both ends of the first edge get a line; divisions
            // must not be zero, or t becomes NaN.
            for (int i = 0; i <= divisions; i++)
            {
                var t = (double)i / divisions;
                // Lines run twice the second edge's length so they overshoot the polygon before
                // being trimmed to it.
                var line = new Line(origin + t * vec1, origin + t * vec1 + 2 * vec2);
                lines.Add(line.ToNurbsCurve());
            }

            return CurveTools.TrimWithRegion(lines, pl.ToPolylineCurve(), tolerance).Item1;
        }

        /// <summary>
        /// This function fills the polygon with parallel lines.
        /// We use the distance to compute the number of divisions.
        /// </summary>
        public static List<Curve> LinesInsidePolygonDistance(Polyline pl, Plane plane, double distance, double tolerance)
        {
            var lines = new List<Curve>();

            var vec1 = pl[0] - pl[1];
            var vec2 = pl[2] - pl[1];
            var origin = pl[1];

            // Number of gaps from edge length: a 10-unit edge with distance 3 gives 3 gaps, 4
            // lines. Clamped to 2..50 so short edges still get lines and long ones stay bounded;
            // distance 0 gives an infinite ratio, which the clamp turns into 50.
            int divisions = (int)(vec1.Length / distance);
            if (divisions < 2)
            { divisions = 2; }
            if (divisions > 50)
            { divisions = 50; }


            for (int i = 0; i <= divisions; i++)
            {
                var t = (double)i / divisions;
                var line = new Line(origin + t * vec1, origin + t * vec1 + 2 * vec2);
                lines.Add(line.ToNurbsCurve());
            }


            // Lines are flattened at a fifth of the tolerance so sampling error stays under the
            // clipping tolerance; both outputs are kept, trimmed pieces first.
            var coupe = Clipper2Rhino.BooleanClosedOpen(ClipType.Intersection,
                 Clipper2Rhino.ConvertCurvesToPolyline(lines, tolerance / 5).ToList(), new List<Polyline> { pl }, plane, tolerance, FillRule.NonZero);
            var komb = new List<Curve>();
            komb.AddRange(coupe.openCurves);
            komb.AddRange(coupe.closedCurves);

            return komb;
        }

        /// <summary>
        /// This function returns a list of curves that are inside the polygon.
        /// </summary>
        /// <remarks>
        /// This function needs attention when working with many lines. 
        /// </remarks>
        public static List<Curve> InsideCurve(Curve polygon, List<Curve> lst_curves, Plane planePolygon, double tolerance, double AngleTolerance)
        {
            var results = new List<Curve>();

            var surf = Brep.CreateEdgeSurface(new List<Curve> { polygon });
            // The planar Brep replaces the edge surface; it throws when the curve is not closed
            // and planar, because index 0 is read unchecked.
            surf = Brep.CreatePlanarBreps(polygon, tolerance)[0];

            foreach (var i in lst_curves)
            {
                var lst_pieces = i.Split(surf, tolerance, AngleTolerance);
                // A curve the surface does not cut is kept whole so it can still be tested for
                // containment.
                if (lst_pieces.Length == 0)
                {
                    lst_pieces = new Curve[] { i };
                }
                foreach (var j in lst_pieces)
                {
                    // Each piece is judged by its midpoint, so pieces that touch the border only
                    // at their ends are kept when the middle is inside.
                    if (polygon.Contains(j.PointAtNormalizedLength(.5f), planePolygon, tolerance) == PointContainment.Inside)
                    {
                        results.Add(j);
                    }
                }
            }
            return results;
        }
    }
}
