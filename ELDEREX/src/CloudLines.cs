/*
 * Indexes line segments in a 3D hash grid by the cells holding their two endpoints, so lines
 * meeting at a point can be found without scanning them all. Lines are kept in a list, and the
 * grid stores their positions in it. AddLines filters the input, and AddLine skips any segment
 * whose two ends already match a stored line within the tolerance, found through
 * GetLinesIndexesNearPoint. Queries collect indexes from the 27 cells around a point and keep
 * those lines with an endpoint within the tolerance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace ELDEREX
{
    public class CloudLines
    {
        /// <summary>
        /// Cell key to indexes into lst_lines; a line is listed under both endpoint cells, and
        /// twice in one list when both ends share a cell.
        /// </summary>
        private readonly Dictionary<Tuple<int, int, int>, List<int>> distionaryBoxLineIndex;

        private BoundingBox boundingBox;

        /// <summary>
        /// 100 times the tolerance, so tolerance 0.01 gives cells 1.0 wide; an endpoint within the
        /// tolerance of a query point then lies in the same or an adjacent cell.
        /// </summary>
        private readonly double sizeOfBox;

        private readonly double toleranceForPointProximity;
        /// <summary>
        /// The grid's stored indexes depend on this list's order; entries are only appended.
        /// </summary>
        private readonly List<Line> lst_lines;

        public CloudLines(double arg_tolerance)
        {
            sizeOfBox = arg_tolerance * 100.0f;
            toleranceForPointProximity = arg_tolerance;
            distionaryBoxLineIndex = new Dictionary<Tuple<int, int, int>, List<int>>();
            boundingBox = BoundingBox.Unset;
            lst_lines = new List<Line>();
        }

        public CloudLines(List<Line> arg_lines, double arg_tolerance) : this(arg_tolerance)
        {
            AddLines(arg_lines);
        }

        /// <summary>
        /// Only valid lines longer than the tolerance reach AddLine, which is the public path into
        /// the grid.
        /// </summary>
        public void AddLines(List<Line> arg_lst_lines)
        {
            foreach (var line in arg_lst_lines)
            {
                if (line.IsValid && line.Length > toleranceForPointProximity)
                    AddLine(line);
            }
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, so its positions are the ones the grid
        /// refers to.
        /// </summary>
        public List<Line> GetLines()
        {
            return lst_lines;
        }

        protected void AddLine(Line arg_line)
        {
            // The duplicate test ignores direction, so a reversed copy of a stored line is also
            // skipped.
            if (!IsLineExisting(arg_line))
            {
                boundingBox.Union(arg_line.From);
                boundingBox.Union(arg_line.To);
                int boxX_From = (int) Math.Floor(arg_line.From.X / sizeOfBox);
                int boxY_From = (int) Math.Floor(arg_line.From.Y / sizeOfBox);
                int boxZ_From = (int) Math.Floor(arg_line.From.Z / sizeOfBox);
                Tuple<int, int, int> boxId_From = new Tuple<int, int, int>(boxX_From, boxY_From, boxZ_From);

                int boxX_To = (int) Math.Floor(arg_line.To.X / sizeOfBox);
                int boxY_To = (int) Math.Floor(arg_line.To.Y / sizeOfBox);
                int boxZ_To = (int) Math.Floor(arg_line.To.Z / sizeOfBox);
                Tuple<int, int, int> boxId_To = new Tuple<int, int, int>(boxX_To, boxY_To, boxZ_To);

                if (!distionaryBoxLineIndex.ContainsKey(boxId_From))
                {
                    distionaryBoxLineIndex[boxId_From] = new List<int>();
                }

                if (!distionaryBoxLineIndex.ContainsKey(boxId_To))
                {
                    distionaryBoxLineIndex[boxId_To] = new List<int>();
                }

                lst_lines.Add(arg_line);
                // The new line's index is Count - 1 only after the append, so lst_lines.Add must
                // come before these two lines.
                distionaryBoxLineIndex[boxId_From].Add(lst_lines.Count - 1);
                distionaryBoxLineIndex[boxId_To].Add(lst_lines.Count - 1);
            }
        }


        /// <summary>
        /// True when some stored line has an endpoint within the tolerance of From and an endpoint
        /// within the tolerance of To. Intersecting the two index lists finds such a line, and
        /// Intersect also drops repeated indexes.
        /// </summary>
        public bool IsLineExisting(Line arg_line)
        {
            List<int> lst_pointsFrom=GetLinesIndexesNearPoint(arg_line.From);
            List<int> lst_pointsTo=GetLinesIndexesNearPoint(arg_line.To);
            var lst_intersections = lst_pointsFrom.Intersect(lst_pointsTo).ToList();
            bool result = false;
            if (lst_intersections.Count > 0)
                result = true;
            return result;
        }

       

        public List<Line> GetLinesNearPoint(Point3d arg_point)
        {
            List<Line> lst_lines = new List<Line>();
            foreach (int lineIndex in GetLinesIndexesNearPoint(arg_point))
            {
                lst_lines.Add(this.lst_lines[lineIndex]);
            }
            return lst_lines;
        }

        /// <summary>
        /// gaps of 1 scans 3 by 3 by 3 cells, which is enough because the tolerance is a hundredth
        /// of a cell. The result can repeat an index when that line is listed more than once among
        /// the scanned cells.
        /// </summary>
        public List<int> GetLinesIndexesNearPoint(Point3d point)
        {
            int boxX = (int)Math.Floor(point.X / sizeOfBox);
            int boxY = (int) Math.Floor(point.Y / sizeOfBox);
            int boxZ = (int) Math.Floor(point.Z / sizeOfBox);

            int gaps = 1;
            List<int> lst_lines = new List<int>();
            for (int gridX = -gaps + boxX; gridX <= gaps + boxX; gridX++)
            {
                for (int gridY = -gaps + boxY; gridY <= gaps + boxY; gridY++)
                {
                    for (int gridZ = -gaps + boxZ; gridZ <= gaps + boxZ; gridZ++)
                    {
                        Tuple<int, int, int> boxId = new Tuple<int, int, int>(gridX, gridY, gridZ);

                        if (!distionaryBoxLineIndex.ContainsKey(boxId)) continue;
                        foreach (var lineIndex in distionaryBoxLineIndex[boxId])
                        {
                            // The comparison is strict, so an endpoint exactly the tolerance away
                            // does not count.
                            bool fromIsNear = this.lst_lines[lineIndex].From.DistanceTo(point) < toleranceForPointProximity;
                            bool toIsNear = this.lst_lines[lineIndex].To.DistanceTo(point) < toleranceForPointProximity;
                            if (fromIsNear || toIsNear)
                            {
                                lst_lines.Add(lineIndex);
                            }
                        }
                    }
                }
            }
            return lst_lines;
        }
    }
}
