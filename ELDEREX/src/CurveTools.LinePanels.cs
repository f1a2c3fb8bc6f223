/*
 * Turns curves and point chains into runs of lines and arcs, removes curves or polylines that
 * share a midpoint, and builds a panel mesh around a network of lines. ArcsAndLines walks a point
 * list greedily, asking IsArcOrLineOk how far one arc or line can stretch within tolerance before
 * it appends that piece. GetMesh calls LinePerp four times per network line to get the corner
 * lines of the two panels that flank it. LinePerp uses Angle and GetWidthAtBeginning to pick the
 * neighbouring line at each vertex and to average widths. GetMesh then groups touching panels with
 * GetIntersections and appends each panel's mesh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using Rhino.Geometry;
using Grasshopper;
using Grasshopper.Kernel.Data;

namespace ELDEREX
{
    public static partial class CurveTools
    {
        enum ArcType { Angle, Radius, Height }

        public struct TraversalSettings
        {
            public int StartPointIndex;
            public bool ReturnToStart;
            public static TraversalSettings Default =>
                new TraversalSettings { StartPointIndex = -1, ReturnToStart = false };
        }

        public struct Edge
        {
            public int TargetNode;
            public int LineIndex;
            public bool IsFlipped;

            public Edge(int targetNode, int lineIndex, bool isFlipped)
            {
                TargetNode = targetNode;
                LineIndex = lineIndex;
                IsFlipped = isFlipped;
            }
        }


        /// <summary>
        /// Runs of segments that are linear within tolerance become one polyline, with collinear
        /// pieces merged within angleTolerance, and each curved segment is kept whole, in order.
        /// The tuple holds that mixed list, then the same list with each non-polyline item replaced
        /// by its ToArcsAndLines approximation, then the result of joining that second list.
        /// </summary>
        public static Tuple<List<Curve>, List<Curve>, List<Curve>> CurveToLinesAndArcsJustCurvedParts(Curve curve, double tolerance, double angleTolerance, double minimumLength, double maximumLength)
        {
            Curve[] curves = curve.DuplicateSegments();
            List<Curve> newCurves = new List<Curve>();
            bool isLast = false;
            List<Line> currentLines = new List<Line>();
            foreach (Curve c in curves)
            {
                // Linear segments are kept as straight lines between their end points, so any
                // slight bow within tolerance is dropped.
                if (c.IsLinear(tolerance))
                {
                    currentLines.Add(new Line(c.PointAtStart, c.PointAtEnd));
                    isLast = true;
                }
                else
                {
                    // A curved segment ends the current run of lines, so the run is flushed as one
                    // polyline before the curve is added, which keeps the original order.
                    if (isLast && currentLines.Count > 0)
                    {
                        // The run's points are its first start point followed by each line's end,
                        // so three lines give four vertices.
                        List<Point3d> points = new List<Point3d>() { currentLines[0].From };
                        foreach (Line l in currentLines)
                        {
                            points.Add(l.To);
                        }
                        Polyline pl = new Polyline(points);
                        pl.MergeColinearSegments(angleTolerance, false);
                        newCurves.Add(pl.ToPolylineCurve());
                        currentLines.Clear();
                    }
                    newCurves.Add(c);
                    isLast = false;
                }
            }

            // A run of linear segments at the end of the curve is never followed by a curved one,
            // so it is flushed here.
            if (currentLines.Count > 0)
            {
                List<Point3d> points = new List<Point3d>() { currentLines[0].From };
                foreach (Line l in currentLines)
                {
                    points.Add(l.To);
                }
                Polyline pl = new Polyline(points);
                pl.MergeColinearSegments(angleTolerance, false);
                newCurves.Add(pl.ToPolylineCurve());
                currentLines.Clear();
            }

            List<Curve> needToTestForArcs = new List<Curve>();
            foreach (Curve c in newCurves)
            {
                // Polylines, including the merged runs, pass through unchanged, so only curved
                // parts are approximated.
                if (c.IsPolyline())
                {
                    needToTestForArcs.Add(c);
                }
                else
                {
                    needToTestForArcs.Add(c.ToArcsAndLines(tolerance, angleTolerance, minimumLength, maximumLength));
                }
            }
            return new Tuple<List<Curve>, List<Curve>, List<Curve>>(newCurves, needToTestForArcs, Curve.JoinCurves(needToTestForArcs).ToList());
            
        }

        /// <summary>
        /// Compares curves by the point at half their length. CloudUniquePoints3D.GetIndexes picks,
        /// by tolerance, which of these midpoints are kept, and the curve behind each returned
        /// index is returned in that order.
        /// </summary>
        public static List<Curve> RemoveDuplicateMiddleCurves(List<Curve> arg_lst_curvesNotSorted, double tolerance)
        {
            List<Point3d> points = new List<Point3d>();
            List<Curve> curves = new List<Curve>();
            foreach (Curve c in arg_lst_curvesNotSorted)
            {
                // Filtering happens before the midpoint list is built, so points and curves stay
                // index-aligned and each returned index maps back to the right curve.
                if (c != null && c.IsValid && c.GetLength() > tolerance)
                {
                    points.Add(c.PointAtNormalizedLength(0.5));
                    curves.Add(c);
                }
            }
            CloudUniquePoints3D CloudPoints = new CloudUniquePoints3D(points);
            int[] IndexPoints = CloudPoints.GetIndexes(tolerance);
            List<Curve> ResultCurves = new List<Curve>();
            foreach (int j in IndexPoints)
            {
                ResultCurves.Add(curves[j]);
            }

            return ResultCurves;
        }

        /// <summary>
        /// Applies the same midpoint test to polylines, taking the midpoint with
        /// PrintTools.GetRelativePointOnPolyline at 0.5. Nothing is filtered, so the indexes map
        /// straight into the input list.
        /// </summary>
        public static List<Polyline> RemoveDuplicateMiddlePolylines(List<Polyline> arg_lst_polylines, double tolerance)
        {
            List<Point3d> points = new List<Point3d>();
            foreach (Polyline pl in arg_lst_polylines)
            {
                points.Add(PrintTools.GetRelativePointOnPolyline(pl, 0.5));
            }
            CloudUniquePoints3D CloudPoints = new CloudUniquePoints3D(points);
            int[] IndexPoints = CloudPoints.GetIndexes(tolerance);
            List<Polyline> ResultPolylines = new List<Polyline>();
            foreach (int j in IndexPoints)
            {
                ResultPolylines.Add(arg_lst_polylines[j]);
            }

            return ResultPolylines;
        }

        /// <summary>
        /// This overload has no radius limit: double.MaxValue lets an arc of any radius pass.
        /// </summary>
        public static PolyCurve PolylineToArcsAndLines(Polyline polyline,
                                                       double tolerance,
                                                       int maxItterations)
        {
            return PolylineToArcsAndLines(polyline, tolerance, double.MaxValue, maxItterations);
        }

        public static PolyCurve PolylineToArcsAndLines(Polyline polyline,
                                                       double tolerance,
                                                       double arg_maxRadius,
                                                       int maxItterations)
        {
            return ArcsAndLines(polyline.ToList(), tolerance, arg_maxRadius, maxItterations);
        }

        public static PolyCurve ArcsAndLines(List<Point3d> points,
                                             double tolerance,
                                             int maxItterations)
        {
            return ArcsAndLines(points, tolerance, double.MaxValue, maxItterations);
        }

        public static PolyCurve ArcsAndLines(List<Point3d> points,
                                             double tolerance,
                                             double arg_maxRadius,
                                             int maxItterations)
        {
            PolyCurve polyCurve = new PolyCurve();

            int indexB = 0;
            int itterations = 0;
            do
            {
                Line resLine = Line.Unset;
                Arc resArc = Arc.Unset;

                // indexELastGood starts one past indexB before any test passes, so each outer
                // round advances at least one point even when the first span fails. In that case
                // nothing is appended for the step.
                int indexE = indexB + 1;
                int indexELastGood = indexB + 1;

                bool good = true;
                do
                {
                    if (IsArcOrLineOk(points, tolerance, arg_maxRadius, indexB, indexE, out Arc currentArc, out Line currentLine))
                    {
                        indexELastGood = indexE;
                        // good
                        indexE = indexE + 1;
                        // Arc and line come from the same successful call, so both describe the
                        // same span.
                        resArc = currentArc;
                        resLine = currentLine;
                    }
                    else
                    {
                        good = false;
                    }

                } while (good);

                indexB = indexELastGood;

                // An accepted arc wins over a line for the same span. When neither was ever
                // accepted, nothing is appended.
                if (resArc != Arc.Unset)
                {
                    polyCurve.Append(resArc);
                }
                else if (resLine != Line.Unset)
                {
                    polyCurve.Append(resLine);
                }

                // maxItterations caps the number of spans tried, so the output can stop short of
                // the last point. With fewer than two points, the first test fails its range
                // check, nothing is appended and the loop ends after one round.
                itterations++;
            } while (indexB < points.Count - 1 && itterations < maxItterations);

            return polyCurve;
        }

        public static bool IsArcOrLineOk(List<Point3d> lst_points, double tolerance, int i, int j, out Arc arc, out Line line)
        {
            return IsArcOrLineOk(lst_points, tolerance, double.MaxValue, i, j, out arc, out line);
        }

        /// <summary>
        /// Tests the span from i to j in two ways. The straight line is kept if every point
        /// strictly between i and j lies closer than tolerance to the segment. The arc through i,
        /// the farthest such point and j is kept if the interior points and the midpoints of
        /// consecutive pairs all lie closer than tolerance to it and its radius is at most
        /// arg_maxRadius. Returns true if either survives; a rejected candidate comes back as
        /// Unset.
        /// </summary>
        public static bool IsArcOrLineOk(List<Point3d> lst_points, double tolerance, double arg_maxRadius, int i, int j, out Arc arc, out Line line)
        {
            arc = Arc.Unset;
            line = Line.Unset;
            // Out-of-range indexes end the test at once with both outputs Unset. i must leave room
            // for at least one following point.
            if (i < 0 || i >= lst_points.Count - 1 || j <= 0 || j >= lst_points.Count)
            {
                return false;
            }

            line = new Line(lst_points[i], lst_points[j]);

            double maxDis = 0;

            int indexMaxDistance = i;
            for (int x = i + 1; x < j; x++)
            {
                // true limits the projection to the finite segment, so points beyond an end are
                // measured to that end.
                Point3d p = line.ClosestPoint(lst_points[x], true);

                double dis = p.DistanceTo(lst_points[x]);

                if ((dis > maxDis))
                {
                    maxDis = dis;
                    indexMaxDistance = x;
                }
            }

            if (maxDis >= tolerance)
            {
                line = Line.Unset;
            }

            // indexMaxDistance stays i when no interior point lies off the line, for example when
            // j == i + 1 or all points are collinear, and then no arc is formed.
            if (indexMaxDistance != i && indexMaxDistance != j)
            {
                Vector3d v1 = lst_points[indexMaxDistance] - lst_points[i];
                Vector3d v2 = lst_points[j] - lst_points[indexMaxDistance];
                // A positive dot product means the direction changes by less than 90 degrees at
                // the farthest point. Sharper bends get no arc.
                if (v1 * v2 > 0)
                {
                    arc = new Arc(lst_points[i], lst_points[indexMaxDistance], lst_points[j]);
                }
            }

            // Tjek hele vejen:

            double maxDis2 = 0;


            // Midpoints between consecutive points are checked as well as the points themselves,
            // so the arc must also follow the straight pieces between vertices.
            for (int x = i; x <= j - 1; x++)
            {
                Point3d p = (lst_points[x] + lst_points[x + 1]) / 2;
                Point3d pp = arc.ClosestPoint(p);
                double curDis = pp.DistanceTo(p);
                if (curDis > maxDis2)
                {
                    maxDis2 = curDis;
                }
            }

            for (int x = i + 1; x < j; x++)
            {
                Point3d pp = arc.ClosestPoint(lst_points[x]);
                double curDis = pp.DistanceTo(lst_points[x]);
                if (curDis > maxDis2)
                {
                    maxDis2 = curDis;
                }
            }

            if (maxDis2 >= tolerance)
            {
                arc = Arc.Unset;
            }

            // Too large radius? 
            if (arc != Arc.Unset && arc.Radius > arg_maxRadius)
            {
                arc = Arc.Unset;
            }


            if (line != Line.Unset || arc != Arc.Unset)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the arc through i, the interior point farthest from segment i–j, and j, with no
        /// tolerance, bend or radius check. It stays Unset when no interior point lies off that
        /// segment, and its indexes are not range-checked.
        /// </summary>
        public static Arc IsArcOk(List<Point3d> lst_points, int i, int j)
        {
            Arc arc = Arc.Unset;

            Line line = new Line(lst_points[i], lst_points[j]);

            double maxDis = 0;


            int indexMaxDistance = i;
            for (int x = i + 1; x < j; x++)
            {
                Point3d p = line.ClosestPoint(lst_points[x], true);

                double dis = p.DistanceTo(lst_points[x]);

                if ((dis > maxDis))
                {
                    maxDis = dis;
                    indexMaxDistance = x;
                }
            }

            if (indexMaxDistance != i && indexMaxDistance != j)
            {
                arc = new Arc(lst_points[i], lst_points[indexMaxDistance], lst_points[j]);
            }

            return arc;
        }

        /// <summary>
        /// Builds a mesh of panels along a line network. P holds the vertices, each LP branch holds
        /// one line as two vertex indexes (begin, end), and each PP branch lists the neighbour
        /// vertex indexes of the vertex with that branch number. Heights act as panel widths at the
        /// vertices and normals set the side direction. Each line yields two panels, one per side,
        /// whose corner lines come from LinePerp. Panels are then grouped into touching rows and
        /// meshed, and the combined mesh has its vertices merged and its normals rebuilt.
        /// </summary>
        public static Mesh GetMesh(List<Point3d> P, DataTree<int> LP, DataTree<int> PP, List<Vector3d> NormalsAtPoint, List<double> HeightsAtPoint, int NumberOfSections, int NumberOfFans, double Striction, List<double> LateralCoordinates, List<double> HeightCoordinates)
        {
            // Standard
            bool useAverageNormalsAtPanelEnds = true;
            double angleThreshold = Math.PI;
            double widthThreshold = 0;
            int minNumFans = 2;

            // Input
            List<Point3d> points = new List<Point3d>(P);
            DataTree<int> lineVertex = new DataTree<int>(LP);
            DataTree<int> vertexVertex = new DataTree<int>(PP);
            List<LDPanel> lines = new List<LDPanel>();

            double width_calc;
            bool isEnd;

            DataTree<Line> linesDataTree = new DataTree<Line>();
            List<Line> LinesOut = new List<Line>();

            // Quick and dirty fix..
            if (HeightsAtPoint.Count < 1)
            {
                // Without heights there are no widths, so an empty mesh is returned instead of
                // indexing an empty list below.
                return new Mesh();
            }

            // Missing heights are filled by repeating the last one, so a single height gives every
            // vertex the same width. The values are appended to the caller's list itself.
            if (HeightsAtPoint.Count < points.Count)
            {
                int h_last = HeightsAtPoint.Count - 1;
                for (int u = HeightsAtPoint.Count; u <= points.Count - 1; u++)
                {
                    HeightsAtPoint.Add(HeightsAtPoint[h_last]);
                }
            }

            List<double> width_b = new List<double>();
            List<double> width_e = new List<double>();

            // width_b and width_e hold, for each line, the height at its begin vertex and at its
            // end vertex.
            for (int w = 0; w < lineVertex.BranchCount; w++)
            {
                width_b.Add(HeightsAtPoint[lineVertex.Branch(w)[0]]);
                width_e.Add(HeightsAtPoint[lineVertex.Branch(w)[1]]);
            }


            // With no normals at all, one normal for the whole network comes from a plane fitted
            // to the points, or the world Z axis if fitting fails. The padding below then copies
            // it to every vertex, again in the caller's list.
            if (NormalsAtPoint.Count < 1)
            {
                if (Plane.FitPlaneToPoints(points, out Plane p) == PlaneFitResult.Failure)
                {
                    NormalsAtPoint.Add(Vector3d.ZAxis);
                }
                else
                {
                    NormalsAtPoint.Add(p.Normal);
                }
            }



            // Hvis der er mindre normaler end punkter, så skaler op...
            if (NormalsAtPoint.Count < points.Count)
            {
                int n_last = NormalsAtPoint.Count - 1;
                for (int u = NormalsAtPoint.Count; u <= points.Count - 1; u++)
                {
                    NormalsAtPoint.Add(NormalsAtPoint[n_last]);
                }
            }

            // Fans are kept within 2 to 20, and sections are kept at 2 or more.
            if (NumberOfFans < 2)
            {
                NumberOfFans = 2;
            }

            if (NumberOfFans > 20)
            {
                NumberOfFans = 20;
            }

            List<Vector3d> normal_begin = new List<Vector3d>();
            List<Vector3d> normal_end = new List<Vector3d>();

            for (int w = 0; w < lineVertex.BranchCount; w++)
            {
                normal_begin.Add(NormalsAtPoint[lineVertex.Branch(w)[0]]);
                normal_end.Add(NormalsAtPoint[lineVertex.Branch(w)[1]]);
            }

            if (NumberOfSections < 2)
            {
                NumberOfSections = 2;
            }

            // Striction is clamped to [-3, 3] and later passed on as Math.Exp(Striction), so the
            // factor runs from about 0.05 to about 20, with 0 giving 1.
            if (Striction <= -3)
            {
                Striction = -3;
            }

            if (Striction >= 3)
            {
                Striction = 3;
            }

            Section section = new Section(LateralCoordinates, HeightCoordinates);


            // For line i, the first two LinePerp calls give the corner lines at its end and begin
            // vertex on one side and form one panel; the next two give the other side. Reversing
            // both the walking direction and the orientation sign leaves cross(direction, normal)
            // unchanged, which is why (true, true) and (false, false) land on the same side.
            for (int i = 0; i < lineVertex.BranchCount; i++)
            {
                Line line;

                // first
                line = LinePerp(points, lineVertex, vertexVertex, true, true, i, width_b, width_e, out isEnd, out width_calc, normal_begin, normal_end);
                // isEnd marks a vertex with no other neighbour, and those corner lines are also
                // collected in LinesOut.
                if (isEnd)
                {
                    LinesOut.Add(line);
                }
                linesDataTree.Add(line, new GH_Path(i * 2));

                LDSide orient1 = new LDSide(lineVertex.Branch(i)[1], points[lineVertex.Branch(i)[1]], line.Direction, isEnd, width_calc, normal_end[i]);

                line = LinePerp(points, lineVertex, vertexVertex, false, false, i, width_b, width_e, out isEnd, out width_calc, normal_begin, normal_end);
                if (isEnd)
                {
                    LinesOut.Add(line);
                }

                linesDataTree.Add(line, new GH_Path(i * 2));

                LDSide orient2 = new LDSide(lineVertex.Branch(i)[0], points[lineVertex.Branch(i)[0]], line.Direction, isEnd, width_calc, normal_begin[i]);

                // Both panels of a line carry the line index i, which GetIntersections compares as
                // lineNumber.
                lines.Add(new LDPanel(orient1, orient2, i));

                // second
                line = LinePerp(points, lineVertex, vertexVertex, false, true, i, width_b, width_e, out isEnd, out width_calc, normal_begin, normal_end);
                if (isEnd)
                {
                    LinesOut.Add(line);
                }
                linesDataTree.Add(line, new GH_Path(i * 2 + 1));

                orient1 = new LDSide(lineVertex.Branch(i)[0], points[lineVertex.Branch(i)[0]], line.Direction, isEnd, width_calc, normal_begin[i]);

                line = LinePerp(points, lineVertex, vertexVertex, true, false, i, width_b, width_e, out isEnd, out width_calc, normal_begin, normal_end);
                if (isEnd)
                {
                    LinesOut.Add(line);
                }

                linesDataTree.Add(line, new GH_Path(i * 2 + 1));

                orient2 = new LDSide(lineVertex.Branch(i)[1], points[lineVertex.Branch(i)[1]], line.Direction, isEnd, width_calc, normal_end[i]);

                lines.Add(new LDPanel(orient1, orient2, i));
            }

            // new sorting 

            DataTree<LDPanel> treeB = new DataTree<LDPanel>();
            DataTree<int> treeNumber = new DataTree<int>();

            int progAll = 0;
            int progRow = 0;
            // Groups panels into rows. Each row starts from the first panel left and then
            // repeatedly pulls in every remaining panel that touches a panel already in the row,
            // until a pass adds none. Each row is therefore a set of panels linked through Touch,
            // and each panel lands in exactly one row.
            while (lines.Count > 0)
            {
                treeB.Add(lines[0], new GH_Path(progRow));
                treeNumber.Add(lines[0].lineNumber, new GH_Path(progRow));
                lines.RemoveAt(0);
                int removed;
                do
                {
                    List<LDPanel> linesAdd = GetIntersections(treeB.Branch(progRow), lines);
                    removed = linesAdd.Count;
                    // Panels are added in reverse of the order found, and each is removed from the
                    // pool so later passes and rows cannot take it again.
                    for (int i = linesAdd.Count - 1; i >= 0; i--)
                    {
                        treeB.Add(linesAdd[i], new GH_Path(progRow));
                        treeNumber.Add(linesAdd[i].lineNumber, new GH_Path(progRow));
                        lines.Remove(linesAdd[i]);
                    }
                } while (removed > 0);
                progAll++;
                progRow++;
            }

            Mesh mesh = new Mesh();
            List<Point3d> pts = new List<Point3d>();
            DataTree<LineCurve> allBoundaries = new DataTree<LineCurve>();
            DataTree<LineCurve> centerLines = new DataTree<LineCurve>();
            for (int i = 0; i < treeB.BranchCount; i++)
            {
                for (int j = 0; j < treeB.Branch(i).Count; j++)
                {
                    mesh.Append(treeB.Branch(i)[j].ToMesh(NumberOfSections, minNumFans, Math.Exp(Striction), angleThreshold, ref pts, ref allBoundaries, ref centerLines, widthThreshold, useAverageNormalsAtPanelEnds, section, NumberOfFans));
                }
            }

            // Merging identical vertices joins the separately meshed panels into one connected
            // mesh before normals are computed and unified.
            mesh.Vertices.CombineIdentical(true, true);
            mesh.FaceNormals.ComputeFaceNormals();
            mesh.Normals.ComputeNormals();
            mesh.UnifyNormals();
            mesh.Compact();

            return mesh;
        }

        /// <summary>
        /// Returns the width, at vertex begin, of the line joining begin and end. For a line stored
        /// begin→end that is its begin width. For a line stored end→begin it is its end width,
        /// because that end sits on begin. If no such line exists, the first begin width is used,
        /// so w_b must not be empty.
        /// </summary>
        public static double GetWidthAtBeginning(int begin, int end, DataTree<int> lineVertex, List<double> w_b, List<double> w_e)
        {
            double width_i_b = w_b[0];
            for (int i_v = 0; i_v < lineVertex.BranchCount; i_v++)
            {
                if (lineVertex.Branches[i_v][0] == begin && lineVertex.Branches[i_v][1] == end)
                {
                    width_i_b = w_b[i_v];
                    break;
                }
                else if (lineVertex.Branches[i_v][0] == end && lineVertex.Branches[i_v][1] == begin)
                {
                    width_i_b = w_e[i_v];
                    break;
                }
            }

            return width_i_b;
        }

        /// <summary>
        /// Returns one panel's corner line at vertex iEnd of line i. one picks which end of the
        /// line is the corner (true: the stored end vertex, with its end width and normal), and two
        /// picks the side sign. Where other lines meet the vertex, the neighbour whose side
        /// direction has the smallest signed angle from this line's side is chosen, or the largest
        /// when orientation is −1. The corner line runs from the vertex against the sum of both
        /// side directions.
        /// </summary>
        public static Line LinePerp(List<Point3d> points, DataTree<int> lineVertex, DataTree<int> vertexVertexes, bool one, bool two, int i, List<double> width_b, List<double> width_e, out bool isEnd, out double width_calc, List<Vector3d> normal_begin, List<Vector3d> normal_end)
        {
            int iBegin;
            int iEnd;

            double orientation;

            double width;

            Vector3d normal;

            if (one)
            {
                iBegin = 0;
                iEnd = 1;

                width = width_e[i];

                normal = normal_end[i];
            }
            else
            {
                iBegin = 1;
                iEnd = 0;

                width = width_b[i];

                normal = normal_begin[i];
            }
            if (two)
            {
                orientation = 1;
            }
            else
            {
                orientation = -1;
            }

            Vector3d vb = new Vector3d();

            Vector3d v_ln_1 = points[lineVertex.Branch(i)[iEnd]] - points[lineVertex.Branch(i)[iBegin]];
            Vector3d ve = new Vector3d();

            Vector3d prevSideDir = Vector3d.CrossProduct(v_ln_1, orientation * normal);
            prevSideDir.Unitize();
            double angle;
            // angle_min starts at ±10, beyond any value Angle returns, so the first other
            // neighbour always becomes the initial choice.
            double angle_min = 10;
            double width_other = width;
            angle_min *= orientation;

            if (vertexVertexes.Branch(lineVertex.Branch(i)[iEnd]).Count > 1)
            {
                isEnd = false;

                for (int j = 0; j < vertexVertexes.Branch(lineVertex.Branch(i)[iEnd]).Count; j++)
                {
                    // The vertex the line came from is skipped, so only other lines at the corner
                    // compete.
                    if (vertexVertexes.Branch(lineVertex.Branch(i)[iEnd])[j] != lineVertex.Branch(i)[iBegin])
                    {
                        Vector3d candidateDir = points[vertexVertexes.Branch(lineVertex.Branch(i)[iEnd])[j]] - points[lineVertex.Branch(i)[iEnd]];
                        Vector3d candidateSideDir = Vector3d.CrossProduct(candidateDir, orientation * normal);
                        candidateSideDir.Unitize();
                        angle = Angle(candidateSideDir, prevSideDir, normal);
                        if (orientation * angle < orientation * angle_min)
                        {
                            angle_min = angle;
                            vb = candidateSideDir;
                            ve = candidateDir;
                            // The chosen neighbour's width at this vertex is averaged with this
                            // line's width below, so both panels meeting at the corner share one
                            // width.
                            width_other = GetWidthAtBeginning(lineVertex.Branch(i)[iEnd], vertexVertexes.Branch(lineVertex.Branch(i)[iEnd])[j], lineVertex, width_b, width_e);
                        }
                    }
                }
            }
            else
            {
                // At a free end the side direction is reused, ve stays zero and angle_min is 0.
                // Traced through: VDrift falls back to the normal, dir is twice prevSideDir and
                // the divisor 2cos²0 is 2, so the line runs exactly width against the side
                // direction.
                isEnd = true;
                angle_min = 0;
                vb = prevSideDir;
            }

            // For example, widths 2 and 4 give 3.
            width += width_other;
            width /= 2;

            width_calc = width;


            // VDrift is the normal of the plane holding this line and the chosen neighbour, turned
            // to agree with the given normal. It becomes that normal when the two lines are
            // parallel or no neighbour was chosen.
            Vector3d VDrift = Vector3d.CrossProduct(v_ln_1, ve);

            if (VDrift * normal < 0)
            {
                VDrift.Reverse();
            }

            if (VDrift.IsTiny())
            {
                VDrift = normal;
            }

            VDrift.Unitize();

            Vector3d dir = (prevSideDir + vb);

            if (vertexVertexes.Branch(lineVertex.Branch(i)[iEnd]).Count > 2)
            {

                // At vertices with three or more lines, dir is replaced by its part perpendicular
                // to VDrift, that is, flattened into the plane of the two lines, unless that part
                // is 0.6 long or less.
                Vector3d dir2 = Vector3d.CrossProduct(VDrift, Vector3d.CrossProduct(dir, VDrift));

                if (dir2.Length > 0.6)
                {
                    dir = dir2;
                }
            }

            // For side directions θ apart, |prevSideDir + vb| is 2cos(θ/2), so dividing by
            // 2cos²(θ/2) gives an offset of width/cos(θ/2), the mitre length before any
            // flattening. For example, at θ = 90° dir has length √2, the divisor is 1 and the
            // corner lies width·√2 away. When that value exceeds 100, the unscaled width·dir is
            // used instead, which keeps the corner finite as θ nears 180°.
            if (width / (2 * Math.Cos(angle_min / 2) * Math.Cos(angle_min / 2)) > 100)
            {
                return new Line(points[lineVertex.Branch(i)[iEnd]], (points[lineVertex.Branch(i)[iEnd]]) - width * dir);
            }
            else
            {
                return new Line(points[lineVertex.Branch(i)[iEnd]], (points[lineVertex.Branch(i)[iEnd]]) - width * dir / (2 * Math.Cos(angle_min / 2) * Math.Cos(angle_min / 2)));
            }
        }

        /// <summary>
        /// Returns the signed angle from v1 to v2 around dirPlane, in (−π, π). acos gives its size,
        /// with clamping against rounding, and the sign of the cross product along dirPlane gives
        /// its sense. With dirPlane = Z, X to Y gives π/2 and Y to X gives 3π/2 − 2π = −π/2, while
        /// opposite vectors give 0 after the final % π. The vectors are struct copies, so unitizing
        /// them leaves the caller's values alone.
        /// </summary>
        public static double Angle(Vector3d v1, Vector3d v2, Vector3d dirPlane)
        {
            v1.Unitize();
            v2.Unitize();

            double angle = Math.Acos(Math.Max(Math.Min(v1 * v2, 1.0), -1.0));
            double dir = Math.Asin(Math.Max(Math.Min(Vector3d.CrossProduct(v1, v2) * dirPlane, 1.0), -1.0));
            double angle2;
            if (dir >= 0)
            {
                angle2 = angle;
            }
            else if (angle >= 0)
            {
                angle2 = 2 * Math.PI - angle;
            }
            else
            {
                angle2 = dir + Math.PI;
            }
            if (angle2 > Math.PI)
            {
                angle2 -= 2 * Math.PI;
            }

            return angle2 % Math.PI;
        }

        /// <summary>
        /// Collects the panels from source that Touch any panel in lines, keeping only the first
        /// found per lineNumber. Both panels of a network line share a number, so one call adds at
        /// most one of them and the other can follow on a later pass.
        /// </summary>
        public static List<LDPanel> GetIntersections(List<LDPanel> lines, List<LDPanel> source)
        {
            List<LDPanel> linesOut = new List<LDPanel>();
            for (int i = 0; i < lines.Count; i++)
            {
                for (int j = 0; j < source.Count; j++)
                {
                    if (lines[i].Touch(source[j]))
                    {
                        bool isNew = true;
                        for (int k = 0; k < linesOut.Count; k++)
                        {
                            if (source[j].lineNumber == linesOut[k].lineNumber)
                            {
                                isNew = false;
                            }
                        }
                        if (isNew)
                        {
                            linesOut.Add(source[j]);
                        }
                    }
                }
            }
            return linesOut;
        }
    }
}
