/*
 * Cuts polylines into alternating dash and gap pieces, splits them at sharp corners, moves the
 * seam of closed ones, aligns the winding of neighbouring closed outlines and builds planar convex
 * hulls. The dash routines keep a pattern index whose parity picks the output list, even for
 * dashes and odd for gaps, and walk the shape by arc length. The two direct variants step vertex
 * to vertex and cut straight segments. The two DashPolyline overloads convert to a NURBS curve and
 * trim it by length parameters. The corner splitters compare the turning angle at each vertex with
 * a limit, and the orientation routine links closed loops through shared edges and spreads flip
 * flags breadth-first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper;
using Rhino;
using Rhino.Geometry;

namespace ELDEREX
{
    public static partial class CurveTools
    {
        /// <summary>
        /// Dashes the polyline by scaling the whole pattern so the pieces fill the length exactly
        /// and both ends are dashes of the first pattern length. Example: length 10 with lengths
        /// [2, 1] gives cycle 3, and 8 / 3 rounds to 3 repeats. That makes unitBase 3·3 + 2 = 11
        /// and unit 10 / 11, so six pieces of about 1.82 and 0.91 alternate and a final 1.82 dash
        /// ends at the last vertex. Every piece differs from its requested length by the factor
        /// unit.
        /// </summary>
        public static (List<Polyline> dash, List<Polyline> gaps) DashPolylineDirectTouchEnds(
       Polyline pl,
       List<double> lengths,
       double phase = 0)
        {
            var dash = new List<Polyline>();
            var gaps = new List<Polyline>();

            if (pl == null || pl.Count < 2 || lengths == null || lengths.Count == 0)
                return (dash, gaps);

            double total = pl.Length;
            if (total <= 1e-12)
                return (dash, gaps);

            // Неправильная пара в конце -> дублируем последнее число gap
            var seg = new List<double>(lengths);
            // An odd pattern gets its last entry repeated so the list holds whole dash/gap pairs;
            // [2, 1, 3] becomes [2, 1, 3, 3]. This makes repeats·seg.Count even, so the closing
            // entry of scaled sits at a dash index.
            if (seg.Count % 2 != 0)
                seg.Add(seg[seg.Count - 1]);

            // cycle = сумма одной полной пары
            double cycle = 0;
            for (int i = 0; i < seg.Count; i++) cycle += seg[i];
            if (cycle <= 1e-12)
                return (dash, gaps);

            // чтобы в конце НЕ было куска короче первой длины,
            // подбираем такую общую длину всех отрезков, чтобы они укладывались
            // ровно: N повторов шаблона + финальный первый dash
            double firstLen = seg[0];
            // The final dash of length firstLen is set aside before counting repeats. If nothing
            // remains after it, the whole polyline is returned as a single copied dash with no
            // gaps.
            double adjusted = total - firstLen;
            if (adjusted <= 0)
            {
                // vырожденный случай: весь полилайн меньше первого dash
                dash.Add(new Polyline(pl));
                return (dash, gaps);
            }

            // Rounding picks the repeat count whose natural length is nearest to the space left,
            // with at least one repeat, so unit stays near 1 and may be above or below it.
            int repeats = Math.Max(1, (int)Math.Round(adjusted / cycle));
            double unitBase = (repeats * cycle + firstLen);
            // Dividing by unitBase makes the scaled list below sum to total, which is what lets
            // the last cut meet the end vertex.
            double unit = total / unitBase;

            // готовим масштабированные длины шаблона (и финальный первый кусок)
            var scaled = new List<double>();
            for (int rep = 0; rep < repeats; rep++)
                for (int i = 0; i < seg.Count; i++)
                    scaled.Add(seg[i] * unit);

            // финальный первый dash (чтобы закончить ровно в конце)
            scaled.Add(firstLen * unit);

            int idx = 0;
            int ptIdx = 0;

            Point3d currentPos = pl[0];
            var currentSegment = new Polyline();
            currentSegment.Add(currentPos);

            bool isDash = true;
            // remaining is the length still owed to the current piece. idx indexes scaled, and
            // ptIdx is the vertex the walk has most recently passed.
            double remaining = scaled[0];

            while (ptIdx < pl.Count - 1)
            {
                var nextPt = pl[ptIdx + 1];
                double distToNext = currentPos.DistanceTo(nextPt);

                // Repeated vertices are stepped over, so the division by distToNext below never
                // sees zero.
                if (distToNext < 1e-12)
                {
                    ptIdx++;
                    continue;
                }

                // The 1e-9 slack lets a cut that lands on a vertex within rounding be taken here,
                // with t clamped to 1, instead of leaving a sliver for the next segment.
                if (remaining <= distToNext + 1e-9)
                {
                    double t = Math.Min(1.0, remaining / distToNext);
                    var splitPoint = currentPos + t * (nextPt - currentPos);
                    currentSegment.Add(splitPoint);

                    if (currentSegment.Count > 1)
                    {
                        if (isDash) dash.Add(currentSegment);
                        else gaps.Add(currentSegment);
                    }

                    idx++;
                    if (idx >= scaled.Count) break;

                    // Parity of idx chooses the list: even entries of scaled are dashes and odd
                    // ones are gaps, matching the paired layout built above.
                    isDash = (idx % 2 == 0);
                    remaining = scaled[idx];

                    // The next piece starts at the cut point, so consecutive pieces share that
                    // point.
                    currentPos = splitPoint;
                    currentSegment = new Polyline();
                    currentSegment.Add(currentPos);
                }
                else
                {
                    // Otherwise the whole segment to the next vertex belongs to the current piece,
                    // and the vertex is kept so the piece follows the corner.
                    remaining -= distToNext;
                    currentPos = nextPt;
                    currentSegment.Add(currentPos);
                    ptIdx++;
                }
            }

            if (currentSegment.Count > 1)
            {
                if (isDash) dash.Add(currentSegment);
                else gaps.Add(currentSegment);
            }
            return (dash, gaps);
        }


        /// <summary>
        /// Разбивает полилинию на dash/gap прямыми отрезками (без NURBS, без ресемплинга вершин).
        /// Используется для равномерных полилиний — 
        /// Возвращает (dash, gap) — то, что попало в dash-отрезки и то, что попало в gap-отрезки.
        /// </summary>
        public static (List<Polyline> dash, List<Polyline> gaps) DashPolylineDirect(
       Polyline pl,
       List<double> lengths,
       double phase = 0)
        {
            var dash = new List<Polyline>();
            var gaps = new List<Polyline>();

            // Uses the same vertex walk as the method above, but with the requested lengths
            // unscaled and shifted by a phase. Pieces stop wherever the polyline ends, so the last
            // one may be shorter than its entry.
            if (pl == null || pl.Count < 2 || lengths == null || lengths.Count == 0)
                return (dash, gaps);

            // --- Общая длина одного полного повторяющегося паттерна
            double cycle = 0;
            for (int i = 0; i < lengths.Count; i++) cycle += lengths[i];
            if (cycle <= 0) return (dash, gaps);

            // Привязываем к фазан
            phase %= cycle;
            // The C# % operator keeps the sign of the dividend, so a negative phase is shifted up;
            // phase −1 with cycle 4 becomes 3.
            if (phase < 0) phase += cycle;

            // Определяем, с какого паттерна начать — ищем паттерн, попавший в фазу
            int patternIndex = 0;
            double phaseRemaining = phase;
            // Skips the whole entries the phase covers and leaves phaseRemaining as the part of
            // the current entry already used. Example: lengths [3, 1] and phase 5 give cycle 4, so
            // phase becomes 1. That is under 3, so patternIndex stays 0 and the first dash is 3 −
            // 1 = 2 long.
            while (phaseRemaining >= lengths[patternIndex % lengths.Count])
            {
                phaseRemaining -= lengths[patternIndex % lengths.Count];
                patternIndex++;
            }

            int ptIdx = 0;

            Point3d currentPos = pl[0];
            var currentSegment = new Polyline();
            currentSegment.Add(currentPos);

            // Dash or gap follows the parity of patternIndex, not the list position. With an
            // odd-length list an entry therefore swaps roles from one cycle to the next; with [2,
            // 1, 1] the fourth piece uses 2 as a gap.
            bool isDash = (patternIndex % 2 == 0);
            double remaining = lengths[patternIndex % lengths.Count] - phaseRemaining;

            while (ptIdx < pl.Count - 1)
            {
                var nextPt = pl[ptIdx + 1];
                double distToNext = currentPos.DistanceTo(nextPt);

                if (distToNext < 1e-12)
                {
                    ptIdx++;
                    continue;
                }

                // There is no slack here. A cut exactly at a vertex is taken with t = 1, and the
                // zero-length step that follows is skipped by the check above.
                if (remaining <= distToNext)
                {
                    // Точка выхода попадает в середину текущего сегмента
                    double t = remaining / distToNext;
                    var splitPoint = currentPos + t * (nextPt - currentPos);
                    currentSegment.Add(splitPoint);

                    // Закрываем сегмент
                    if (currentSegment.Count > 1)
                    {
                        if (isDash) dash.Add(currentSegment);
                        else gaps.Add(currentSegment);
                    }

                    // Следующий паттерн
                    patternIndex++;
                    isDash = (patternIndex % 2 == 0);
                    // The pattern repeats without limit, so the walk ends only when the vertices
                    // run out.
                    remaining = lengths[patternIndex % lengths.Count];

                    // Начинаем новый сегмент с текущей point
                    currentPos = splitPoint;
                    currentSegment = new Polyline();
                    currentSegment.Add(currentPos);
                }
                else
                {
                    // Весь следующий отрезок не достигается в текущем сегменте
                    remaining -= distToNext;
                    currentPos = nextPt;
                    currentSegment.Add(currentPos);
                    ptIdx++;
                }
            }

            // Закрываем последний сегмент
            if (currentSegment.Count > 1)
            {
                if (isDash) dash.Add(currentSegment);
                else gaps.Add(currentSegment);
            }

            return (dash, gaps);
        }


        /// <summary>
        /// Быстрое разбиение полилинии на dash/gap с помощью NURBS.
        /// Вместо равномерных индексов вершин используем параметр кривой:
        /// точки разрыва считаются в искомой длине, как в пунктирной линии.
        /// </summary>
        public static (List<Polyline> dash, List<Polyline> gaps) DashPolyline(
            Polyline pl,
            List<double> lengths,
            double phase)
        {
            var dash = new List<Polyline>();
            var gaps = new List<Polyline>();

            if (pl == null || pl.Count < 2 || lengths == null || lengths.Count == 0)
                return (dash, gaps);

            // The polyline becomes a NURBS curve so that arc-length positions can be turned into
            // curve parameters with LengthParameter and cut with Trim.
            var nurbs = pl.ToNurbsCurve();
            double totalLength = nurbs.GetLength();
            double cycle = lengths.Sum();
            if (cycle <= 0) return (dash, gaps);

            // Phase как смещение вдоль паттерна: ищем, с какого куска мы начинаем
            phase %= cycle;
            if (phase < 0) phase += cycle;

            int patternIndex = 0;
            double phaseRemaining = phase;
            // Uses the same phase lookup as DashPolylineDirect; see the example there.
            while (phaseRemaining >= lengths[patternIndex % lengths.Count])
            {
                phaseRemaining -= lengths[patternIndex % lengths.Count];
                patternIndex++;
            }

            double currentLength = 0;

            bool firstOffset = true;
            while (currentLength < totalLength)
            {
                double segment = lengths[patternIndex % lengths.Count];
                // Only the first piece is shortened by the phase, and later pieces use full
                // entries.
                double offset = firstOffset ? (segment - phaseRemaining) : segment;
                firstOffset = false;
                bool isDash = (patternIndex % 2) == 0;
                double nextLength = currentLength + offset;
                // The last piece is clamped to the curve end, so it can be shorter than its entry.
                // currentLength then reaches totalLength and the loop exits.
                if (nextLength > totalLength) nextLength = totalLength;

                // When a length cannot be mapped to a parameter, the piece is dropped.
                // currentLength and patternIndex still advance, so later pieces keep their
                // positions and dash/gap roles.
                if (nurbs.LengthParameter(currentLength, out double t0)
                    && nurbs.LengthParameter(nextLength, out double t1)) 
                {
                    var subCurve = nurbs.Trim(t0, t1);
                    // A piece is added only when Trim returns a curve that converts to a polyline.
                    // Any other piece is skipped without changing the alternation.
                    if (subCurve != null && subCurve.TryGetPolyline(out var part))
                    {
                        if (isDash) dash.Add(part);
                        else gaps.Add(part);
                    }
                }

                currentLength = nextLength;
                patternIndex++;
            }

            return (dash, gaps);
        }

        /// <summary>
        /// Быстрое разбиение полилинии на dash/gap с помощью NURBS.
        /// Вместо деления вершин считаем точки разрыва в искомой длине.
        /// </summary>
        public static (List<Polyline> dash, List<Polyline> gaps) DashPolyline(
            Polyline pl,
            List<double> lengths)
        {
            var dash = new List<Polyline>();
            var gaps = new List<Polyline>();

            if (pl == null || pl.Count < 2 || lengths == null || lengths.Count == 0)
                return (dash, gaps);

            // Преобразуем в кривую NURBS
            var nurbs = pl.ToNurbsCurve();
            double totalLength = nurbs.GetLength();

            double currentLength = 0;
            int patternIndex = 0;

            // A zero or negative pattern length stops currentLength from advancing. A pattern
            // whose cycle is not positive returns empty lists.
            if (lengths.Sum() <= 0) return (dash, gaps);
            // Runs the same loop as the phase overload, always starting at pattern entry 0. Here
            // the Boolean results of LengthParameter are ignored.
            while(currentLength < totalLength)
            {
                double offset = lengths[patternIndex % lengths.Count];
                bool isDash = (patternIndex % 2) == 0;
                double nextLength = currentLength + offset;
                if (nextLength > totalLength) nextLength = totalLength;

                nurbs.LengthParameter(currentLength, out double t0);
                nurbs.LengthParameter(nextLength, out double t1);
                var subCurve = nurbs.Trim(t0, t1);
                if(subCurve != null && subCurve.TryGetPolyline(out var part)) 
                {
                    if (isDash) dash.Add(part);
                    else gaps.Add(part);
                }

                currentLength = nextLength;
                patternIndex++;
            }

            return (dash, gaps);
        }


        /// <summary>
        /// Rotates a closed polyline so it starts at the vertex found at fraction t of its point
        /// count, keeping the same loop. Example: five points (four corners plus the closing copy)
        /// with t = 0.5 give splitIndex 2. The new order is p2, p3, p4, p1, p2, where p4 is the
        /// closing copy of p0.
        /// </summary>
        public static Polyline MoveSeamOfClosedPolyline(Polyline pl, double t)
        {
            if (t < 0)
            {
                // Adding the whole part moves a negative t into (−1, 0], and the loop below lifts
                // it into [0, 1): −2.3 becomes −0.3 and then 0.7. Values of 1 or more wrap through
                // the modulo further down instead.
                t += Math.Floor(Math.Abs(t));
            }
            while (t < 0)
            {
                t += 1;
            }

            // An open polyline is returned as the same instance, not a copy.
            if (!pl.IsClosed) return pl; 
            // The integer part is taken before the modulo; t = 1.25 on 5 points gives (int)6.25 =
            // 6, and 6 % 5 = 1.
            int splitIndex = (int)(pl.Count * t) % pl.Count;
            if (splitIndex == 0)
                return new Polyline(pl);

            // The first loop copies from splitIndex to the end, which includes the closing copy of
            // vertex 0. The second loop starts at 1 so that vertex is not repeated, and the final
            // Add repeats the new start to close the loop again.
            var newPL = new List<Point3d>();
            for (int i = splitIndex; i < pl.Count; i++)
            {
                newPL.Add(pl[i]);

            }
            if (splitIndex > 1)
                for (int i = 1; i < splitIndex; i++)
                {
                    newPL.Add(pl[i]);
                }
            newPL.Add(newPL[0]);
            return new Polyline(newPL);

        }


        /// <summary>
        /// Cuts a polyline at each interior vertex where the direction turns by more than the
        /// limit, and adjacent pieces share the corner vertex. The first and last points always end
        /// pieces, even on a closed polyline, so the seam is never tested as a corner. Example: the
        /// path (0,0), (1,0), (1,1), (0,1) with a 45° limit turns 90° at both interior vertices and
        /// yields three one-segment pieces.
        /// </summary>
        public static List<Polyline> SplitByAngleNoShiftInPolyline(
            Polyline polyline,
            double angleLimitDegrees)
        {
            var result = new List<Polyline>();

            if (polyline == null || polyline.Count < 2)
                return result;

            if (polyline.Count == 2)
            {
                result.Add(new Polyline(polyline));
                return result;
            }

            double angleLimit = RhinoMath.ToRadians(angleLimitDegrees);

            Polyline currentSegment = new Polyline();
            currentSegment.Add(polyline[0]);

            // Проходим по всем точкам, кроме первой и последней
            for (int i = 1; i < polyline.Count - 1; i++)
            {
                Point3d prev = polyline[i - 1];
                Point3d curr = polyline[i];
                Point3d next = polyline[i + 1];

                Vector3d v1 = curr - prev;
                Vector3d v2 = next - curr;

                // VectorAngle gives the angle between the incoming and outgoing directions: 0 for
                // straight continuation and up to π for a reversal. The limit is therefore a
                // turning angle, not an interior angle.
                double angle = Vector3d.VectorAngle(v1, v2);

                currentSegment.Add(curr);

                // The corner closes the current piece and also starts the next one.
                if (angle > angleLimit)
                {
                    result.Add(currentSegment);
                    currentSegment = new Polyline();
                    currentSegment.Add(curr);
                }
            }

            // Добавляем последнюю точку
            currentSegment.Add(polyline[polyline.Count - 1]);
            result.Add(currentSegment);

            return result;
        }


        /// <summary>
        /// Splits the same way as SplitByAngleNoShiftInPolyline. The difference is that a closed
        /// polyline with more than three points is first rotated to begin at a sharp corner, so the
        /// seam no longer cuts a straight run into two pieces.
        /// </summary>
        public static List<Polyline> SplitByAngle(
            Polyline polyline,
            double angleLimitDegrees)
        {
            var result = new List<Polyline>();

            if (polyline == null || polyline.Count < 2)
                return result;

            double angleLimit = RhinoMath.ToRadians(angleLimitDegrees);

            Polyline working = new Polyline(polyline);

            // Уникальные точки для закрытой полилинии
            if (working.IsClosed && working.Count > 3)
            {
                // ucount counts the vertices without the closing copy. Indices wrap modulo ucount,
                // so the angle at vertex 0 uses the last distinct vertex as its predecessor.
                int ucount = working.Count - 1;
                int breakIndex = -1;

                // Поиск "наилучшего" стыковочного индекса:
                // выбираем первую вершину, где есть резкий излом
                for (int i = 0; i < ucount; i++)
                {
                    Point3d prev = working[(i - 1 + ucount) % ucount];
                    Point3d curr = working[i];
                    Point3d next = working[(i + 1) % ucount];

                    Vector3d v1 = curr - prev;
                    Vector3d v2 = next - curr;

                    double angle = Vector3d.VectorAngle(v1, v2);
                    if (angle > angleLimit)
                    {
                        breakIndex = i;
                        break;
                    }
                }

                // Если изломов нет — возвращаем исходную полилинию без разрывов
                if (breakIndex == -1)
                {
                    // With no corner above the limit, the closed loop is returned whole as a
                    // single copied piece.
                    result.Add(working);
                    return result;
                }

                // Сдвигаем полилинию так, чтобы breakIndex стал началом
                List<Point3d> shifted = new List<Point3d>();
                // i runs to ucount inclusive, so the last point equals the first and the shifted
                // list stays closed. Example: breakIndex 2 with four distinct vertices gives p2,
                // p3, p0, p1, p2.
                for (int i = 0; i <= ucount; i++)
                {
                    shifted.Add(working[(breakIndex + i) % ucount]);
                }

                working = new Polyline(shifted);
            }

            // A two-point input is copied unchanged, because it has no interior vertex to test.
            if (working.Count == 2)
            {
                result.Add(new Polyline(working));
                return result;
            }

            Polyline currentSegment = new Polyline();
            currentSegment.Add(working[0]);

            // This is the same interior walk as the no-shift version. After rotation, the start
            // and end point is the chosen corner, so the first and last pieces meet there.
            for (int i = 1; i < working.Count - 1; i++)
            {
                Point3d prev = working[i - 1];
                Point3d curr = working[i];
                Point3d next = working[i + 1];

                Vector3d v1 = curr - prev;
                Vector3d v2 = next - curr;

                double angle = Vector3d.VectorAngle(v1, v2);

                currentSegment.Add(curr);

                if (angle > angleLimit)
                {
                    result.Add(currentSegment);
                    currentSegment = new Polyline();
                    currentSegment.Add(curr);
                }
            }

            // Добавляем последнюю точку
            currentSegment.Add(working[working.Count - 1]);
            result.Add(currentSegment);

            return result;
        }

        // Упорядочивает полилинии так, чтобы все смежные имели одинаковую ориентацию
        public static List<Curve> OrientPolylinesConsistently(List<Curve> curves, double tolerance = 1e-4)
        {
            // Reverses some closed curves so that neighbours sharing an edge agree in winding,
            // judged by the direction in which each traverses the shared edge. The result keeps
            // the input count and order. Null inputs stay null, and every other curve is
            // duplicated and reversed only when its flip flag is set.
            if (curves == null || curves.Count == 0)
                return new List<Curve>();

            int N = curves.Count;
            var polylines = new Polyline[N];
            
            // Convert to polyline and ensure closed
            for (int i = 0; i < N; i++)
            {
                if (curves[i] != null && curves[i].TryGetPolyline(out var p))
                {
                    // An open polyline with more than two points gets its first point appended, so
                    // its wrap-around edge also takes part in matching. This changes only the
                    // local polyline, not the curve returned.
                    if (!p.IsClosed && p.Count > 2)
                        p.Add(p[0]); // Ensure loop is complete
                    polylines[i] = p;
                }
            }

            // Szervezés élek szerint. Edge -> (PolylineIndex, EdgeStart, EdgeEnd)
            var edgeMap = new Dictionary<EdgeKey, List<(int polyIndex, Point3d eStart, Point3d eEnd)>>();
            
            // Each segment is recorded under an EdgeKey with the polyline index and the segment's
            // start and end as traversed. Segments whose keys compare equal end up in one list.
            for (int i = 0; i < N; i++)
            {
                var p = polylines[i];
                if (p == null || p.Count < 3) continue;
                
                for (int j = 0; j < p.Count - 1; j++)
                {
                    var ptA = p[j];
                    var ptB = p[j + 1];
                    // Segments shorter than tolerance are left out of matching.
                    if (ptA.DistanceTo(ptB) < tolerance) continue;
                    
                    EdgeKey key = new EdgeKey(ptA, ptB, tolerance);
                    
                    if (!edgeMap.TryGetValue(key, out var refs))
                    {
                        refs = new List<(int, Point3d, Point3d)>();
                        edgeMap[key] = refs;
                    }
                    refs.Add((i, ptA, ptB)); // Store the original direction for this particular occurrence
                }
            }

            var adjacency = new List<(int neighbor, bool isSameDirection)>[N];
            for (int i = 0; i < N; i++) adjacency[i] = new List<(int, bool)>();

            foreach (var kv in edgeMap)
            {
                var references = kv.Value;
                // Only an edge referenced exactly twice links two polylines. Edges met once, or
                // three or more times, add no constraint.
                if (references.Count == 2)
                {
                    var ref1 = references[0];
                    var ref2 = references[1];
                    
                    // Если вершины добавлены в одном напрвлении одна вершина начальная другая конечная для review
                    bool isSameDirectionInCurrentState = (ref1.eStart.DistanceTo(ref2.eStart) < tolerance) || 
                                                         (ref1.eEnd.DistanceTo(ref2.eEnd) < tolerance);
                    
                    // The flag is true when both references run the shared edge the same way.
                    // Loops with the same winding traverse a common edge in opposite directions,
                    // so a true flag means the pair disagrees and one of them must flip.
                    adjacency[ref1.polyIndex].Add((ref2.polyIndex, isSameDirectionInCurrentState));
                    adjacency[ref2.polyIndex].Add((ref1.polyIndex, isSameDirectionInCurrentState));
                }
            }

            var visited = new bool[N];
            var flip = new bool[N];

            // A breadth-first search over each connected group keeps the first polyline's
            // direction as the reference and derives each neighbour's flip from its parent's. A
            // polyline reached by several paths keeps the value from its first visit, so
            // contradictory constraints are not reconciled. Curves that did not convert to
            // polylines are never roots and keep flip false.
            for (int i = 0; i < N; i++)
            {
                if (visited[i] || polylines[i] == null) continue;
                
                var queue = new Queue<int>();
                queue.Enqueue(i);
                visited[i] = true;
                flip[i] = false;
                
                while (queue.Count > 0)
                {
                    int u = queue.Dequeue();
                    foreach (var edge in adjacency[u])
                    {
                        int v = edge.neighbor;
                        bool isSame = edge.isSameDirection;
                        if (!visited[v])
                        {
                            visited[v] = true;
                            
                            // Если ориентация совпадает, меняем бит инверсии для V.
                            flip[v] = isSame ? !flip[u] : flip[u];
                            queue.Enqueue(v);
                        }
                    }
                }
            }

            var result = new List<Curve>();
            for (int i = 0; i < N; i++)
            {
                if (curves[i] == null)
                {
                    result.Add(null);
                    continue;
                }
                
                // Reversal is applied to a duplicate of the input curve, so the closing point
                // added during matching never reaches the output.
                Curve c = curves[i].DuplicateCurve();
                if (flip[i])
                    c.Reverse();
                result.Add(c);
            }
            
            return result;
        }


        /// <summary>
        /// Z component of the cross product of vectors P0P1 and P0P2.
        /// Positive = counter‑clockwise, negative = clockwise.
        /// </summary>
        public static double Cross2D(Point3d p0, Point3d p1, Point3d p2)
        {
            // Only X and Y are used and Z is ignored. Example: p0 (0,0), p1 (1,0) and p2 (0,1)
            // give 1·1 − 0·0 = 1, a left turn.
            return (p1.X - p0.X) * (p2.Y - p0.Y) -
                   (p1.Y - p0.Y) * (p2.X - p0.X);
        }


        /// <summary>
        /// Returns the convex hull of a 2D point collection using
        /// a Graham scan around the lowest point (O(n log n)).
        /// </summary>
        public static Polyline ComputeConvexHull(IList<Point3d> points)
        {
            // Empty input gives an empty polyline. One or two points give a degenerate closed
            // polyline built from the raw points, keeping their Z, whereas three or more are
            // flattened to Z = 0.
            if (points == null || points.Count == 0)
                return new Polyline(); // empty

            if (points.Count == 1)
            {
                Point3d p = points[0];
                return new Polyline(new[] { p, p }); // closed polyline back to same point
            }

            if (points.Count == 2)
            {
                Point3d p0 = points[0], p1 = points[1];
                return new Polyline(new[] { p0, p1, p0 }); // line to another and back
            }

            var pts = points.Select(p => new Point3d(p.X, p.Y, 0)).ToList();
            // The pivot has the smallest Y, with ties broken by smallest X, so every other point
            // lies at a polar angle in [0, π] from it.
            var lowest = pts.OrderBy(p => p.Y).ThenBy(p => p.X).First();
            // IndexOf returns the first equal point, so only that copy of the pivot is left out of
            // the sort; any duplicates stay in sorted.
            int lowestIdx = pts.IndexOf(lowest);

            // Ordering by angle and then by distance gives a counterclockwise sweep around the
            // pivot, seen looking down the Z axis, with nearer points first when angles tie.
            var sorted = pts
                .Select((p, i) => new { Point = p, Index = i })
                .Where(p => p.Index != lowestIdx)
                .OrderBy(p => Math.Atan2(p.Point.Y - lowest.Y, p.Point.X - lowest.X))
                .ThenBy(p => (p.Point - lowest).Length)
                .Select(p => p.Point)
                .ToList();

            var hull = new List<Point3d> { lowest };

            if (sorted.Count > 0)
                hull.Add(sorted[0]);

            foreach (var pt in sorted.Skip(1))
            {
                // A non-positive cross product means the last hull point does not make a left turn
                // toward pt, so that point is popped. This drops right turns and collinear points
                // and keeps only strictly convex corners.
                while (hull.Count >= 2 &&
                       Cross2D(hull[hull.Count - 2],
                               hull[hull.Count - 1],
                               pt) <= 0)
                {
                    hull.RemoveAt(hull.Count - 1);
                }
                hull.Add(pt);
            }

            // Appending the pivot closes the hull, so a hull of k corners has k + 1 points.
            if (hull.Count > 0)
                hull.Add(hull[0]);

            return new Polyline(hull);
        }


    }



}
