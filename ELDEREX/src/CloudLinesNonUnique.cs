/*
 * Builds the same endpoint-cell grid for line segments as the unique version, but keeps every
 * line, duplicates included, next to a string tag in a parallel list. A line and its tag share one
 * index, so queries near a point can return the lines, their indexes or their tags. IsLineExisting
 * is available to callers, but AddLine does not consult it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace ELDEREX
{
    public class CloudLinesNonUnique
    {
        /// <summary>
        /// Cell key to indexes shared by lst_lines and lst_metaDatas; each line is listed under
        /// both of its endpoint cells.
        /// </summary>
        private Dictionary<Tuple<int, int, int>, List<int>> distionaryBoxLineIndex;

        private BoundingBox boundingBox;

        /// <summary>
        /// 100 times the tolerance; an endpoint within the tolerance of a point then lies in the
        /// same or a neighbouring cell, so the three-cell search window suffices.
        /// </summary>
        private double sizeOfBox;

        private double toleranceForPointProximity;

        private List<Line> lst_lines;

        /// <summary>
        /// Parallel to lst_lines: entry i tags line i, which holds because AddLine appends to both
        /// lists together.
        /// </summary>
        private List<string> lst_metaDatas;

        public CloudLinesNonUnique(double arg_tolerance)
        {
            
            sizeOfBox = arg_tolerance * 100.0f;
            toleranceForPointProximity = arg_tolerance;
            distionaryBoxLineIndex = new Dictionary<Tuple<int, int, int>, List<int>>();
            boundingBox = BoundingBox.Unset;
            lst_lines = new List<Line>();
            lst_metaDatas = new List<string>();
        }

        /// <summary>
        /// Every line in this batch gets the same tag, arg_index.
        /// </summary>
        public CloudLinesNonUnique(List<Line> arg_lines, string arg_index, double arg_tolerance) : this(arg_tolerance)
        {
            AddLines(arg_lines, arg_index);
        }

        /// <summary>
        /// Tags all lines with "0".
        /// </summary>
        public CloudLinesNonUnique(List<Line> arg_lines, double arg_tolerance) : this(arg_tolerance)
        {
            AddLines(arg_lines, "0");
        }

        /// <summary>
        /// There is no validity or length filter here, unlike the unique cloud, so zero-length and
        /// invalid lines are stored too.
        /// </summary>
        public void AddLines(List<Line> arg_lst_lines, string arg_data)
        {
            foreach (var line in arg_lst_lines)
            {
                AddLine(line, arg_data);
            }
        }

        /// <summary>
        /// The stored lists are returned, not copies; their order is what the grid indexes and the
        /// tags refer to.
        /// </summary>
        public List<Line> GetLines()
        {
            return lst_lines;
        }

        public List<string> GetMetaData()
        {
            return lst_metaDatas;
        }


        /// <summary>
        /// Both lists grow by one before the new index Count - 1 is recorded, which keeps line, tag
        /// and grid entries aligned. When both ends fall in one cell, the index is listed there
        /// twice.
        /// </summary>
        public void AddLine(Line arg_line, string arg_data)
        {

            boundingBox.Union(arg_line.From);
            boundingBox.Union(arg_line.To);
            int boxX_From = (int)Math.Floor(arg_line.From.X / sizeOfBox);
            int boxY_From = (int)Math.Floor(arg_line.From.Y / sizeOfBox);
            int boxZ_From = (int)Math.Floor(arg_line.From.Z / sizeOfBox);
            Tuple<int, int, int> boxId_From = new Tuple<int, int, int>(boxX_From, boxY_From, boxZ_From);

            int boxX_To = (int)Math.Floor(arg_line.To.X / sizeOfBox);
            int boxY_To = (int)Math.Floor(arg_line.To.Y / sizeOfBox);
            int boxZ_To = (int)Math.Floor(arg_line.To.Z / sizeOfBox);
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
            lst_metaDatas.Add(arg_data);
            distionaryBoxLineIndex[boxId_From].Add(lst_lines.Count - 1);
            distionaryBoxLineIndex[boxId_To].Add(lst_lines.Count - 1);
        }

        /// <summary>
        /// True when one stored line has an endpoint near From and one near To within the
        /// tolerance, in either direction; repeated indexes from the queries drop out in Intersect.
        /// </summary>
        public bool IsLineExisting(Line arg_line)
        {
            List<int> lst_pointsFrom = GetLinesIndexesNearPoint(arg_line.From);
            List<int> lst_pointsTo = GetLinesIndexesNearPoint(arg_line.To);
            var lst_intersections = lst_pointsFrom.Intersect(lst_pointsTo).ToList();
            bool result = false;
            if (lst_intersections.Count > 0)
                result = true;
            return result;
        }

        /// <summary>
        /// Returns one tag per matching index, so a line found twice yields its tag twice. The
        /// local list shadows the field, hence this. to reach the stored tags.
        /// </summary>
        public List<string> GetMetaDataNearPoint(Point3d arg_point)
        {
            List<string> lst_metaDatas = new List<string>();
            foreach (int lineIndex in GetLinesIndexesNearPoint(arg_point))
            {
                lst_metaDatas.Add(this.lst_metaDatas[lineIndex]);
            }

            return lst_metaDatas;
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
        /// Scans the 27 cells around the point's cell and keeps indexes of lines with either end
        /// strictly closer than the tolerance. Example: tolerance 0.1 gives cells 10 wide, so the
        /// point (15, -3, 0) is in cell (1, -1, 0), and X cells 0 to 2, Y cells -2 to 0 and Z cells
        /// -1 to 1 are scanned.
        /// </summary>
        public List<int> GetLinesIndexesNearPoint(Point3d point)
        {
            int boxX = (int)Math.Floor(point.X / sizeOfBox);
            int boxY = (int)Math.Floor(point.Y / sizeOfBox);
            int boxZ = (int)Math.Floor(point.Z / sizeOfBox);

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
