/*
 * Keeps circles in a 2D hash grid keyed by the floored X and Y of each center divided by the cell
 * size. It uses that grid to build packings where a circle is accepted only if it touches no
 * circle already accepted. The constructors pick an order for the input. The batch methods add the
 * first circle unconditionally and pass each later one to AddCircleNotTouchingOthersCircles, which
 * scans nearby cells and calls AddCircle only on success. Size is used by every key computation,
 * so it must stay the same between adding circles and querying them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace ELDEREX
{
    // make a class for storing a cloud of circles
    public class CloudCircles2D
    {

        /// <summary>
        /// Maps a cell key (X index, Y index) to the circles whose centers fall in that cell; a
        /// cell has an entry only once a circle lands in it.
        /// </summary>
        private Dictionary<Tuple<int, int>, List<Circle>> dict1;

        private BoundingBox boundingBox;

        /// <summary>
        /// Cell edge length; the batch method with an offset overwrites it with the largest radius
        /// of its input.
        /// </summary>
        private double Size;
        /// <summary>
        /// Which circles are accepted depends on the order they are tried, so methodOfSort picks
        /// it: -1 largest radius first, 1 smallest first, 2, 3 and 4 ascending center X, Y or Z,
        /// and 0 or any other value keeps the input order. tolerance becomes the offset of the
        /// touch test.
        /// </summary>
        public CloudCircles2D(List<Circle> circles, int methodOfSort, double tolerance) : this()
        {
            switch (methodOfSort)
            {
                case -1:
                    var circles1 = circles.OrderByDescending(circle => circle.Radius);
                    AddCirclesNotTouchingOthersCirclesOffset(circles1.ToList(), tolerance);
                    break;
                // The default label sits before the numbered cases, but a C# switch matches by
                // value, not by position, so 0 and unknown values both keep the input order.
                default:
                    AddCirclesNotTouchingOthersCirclesOffset(circles, tolerance);
                    break;
                case 0:
                    AddCirclesNotTouchingOthersCirclesOffset(circles, tolerance);
                    break;
                case 1:
                    var circles2 = circles.OrderBy(circle => circle.Radius);
                    AddCirclesNotTouchingOthersCirclesOffset(circles2.ToList(), tolerance);
                    break;
                case 2:
                    var circles3 = circles.OrderBy(circle => circle.Center.X);
                    AddCirclesNotTouchingOthersCirclesOffset(circles3.ToList(), tolerance);
                    break;
                case 3:
                    var circles4 = circles.OrderBy(circle => circle.Center.Y);
                    AddCirclesNotTouchingOthersCirclesOffset(circles4.ToList(), tolerance);
                    break;
                case 4:
                    var circles5 = circles.OrderBy(circle => circle.Center.Z);
                    AddCirclesNotTouchingOthersCirclesOffset(circles5.ToList(), tolerance);
                    break;
            }
            
        }
        /// <summary>
        /// Chains to the 1.0 cell size, which the batch add then replaces with the largest radius,
        /// and packs with an offset of zero, so even circles meeting at a single point are
        /// rejected.
        /// </summary>
        public CloudCircles2D(List<Circle> circles) : this()
        {
            AddCirclesNotTouchingOthersCircles(circles);
        }
        public CloudCircles2D() : this(1.0f)
        {
        }

        public CloudCircles2D(double arg_size)
        {
            Size = arg_size;
            dict1 = new Dictionary<Tuple<int, int>, List<Circle>>();
            boundingBox = BoundingBox.Unset;
        }

        public void AddCircles(List<Circle> lst_circles)
        {
            foreach (Circle circle in lst_circles)
            {
                AddCircle(circle);
            }
        }

        public List<Circle> GetAllCircles()
        {
            var lst_Circles = new List<Circle>();
            foreach(var values in dict1.Values)
            {
                lst_Circles.AddRange(values);
            }
            return lst_Circles;
        }

        public void AddCircle(Circle circle)
        {

            boundingBox.Union(circle.Center);
            // Math.Floor rather than a cast keeps negative coordinates in the right cell: with
            // Size 2, center (-0.5, 3.1) goes to cell (-1, 1), while truncation would give (0, 1).
            int boxX = (int)Math.Floor(circle.Center.X / Size);
            int boxY = (int)Math.Floor(circle.Center.Y / Size);
            Tuple<int, int> boxId = new Tuple<int, int>(boxX, boxY);

            if (dict1.ContainsKey(boxId))
            {
                dict1[boxId].Add(circle);
            }
            else
            {
                dict1[boxId] = new List<Circle>();
                dict1[boxId].Add(circle);
            }
        }

        /// <summary>
        /// Keeps the current Size and takes maxRadius from the caller, who must make it at least
        /// every radius involved so the search window reaches all possible overlaps. Throws on an
        /// empty list because circles[0] is read first.
        /// </summary>
        public void AddCirclesNotTouchingOthersCircles(List<Circle> circles, double maxRadius)
        {
            AddCircle(circles[0]);
            for (int ind = 1; ind < circles.Count; ind++)
            {
                AddCircleNotTouchingOthersCircles(circles[ind], maxRadius, 0.0f);
            }
        }

        public void AddCirclesNotTouchingOthersCircles(List<Circle> circles, double maxRadius, double offset)
        {
            AddCircle(circles[0]);
            for (int ind = 1; ind < circles.Count; ind++)
            {
                AddCircleNotTouchingOthersCircles(circles[ind], maxRadius, offset);
            }
        }

        /// <summary>
        /// Zero-offset packing that also resets Size through the offset version.
        /// </summary>
        public void AddCirclesNotTouchingOthersCircles(List<Circle> circles)
        {
            AddCirclesNotTouchingOthersCirclesOffset(circles, 0.0f);
        }
        /// <summary>
        /// The first pass finds the largest radius so that one cell spans it. A list with no
        /// circles leaves maxRadius at 0 and then fails at circles[0].
        /// </summary>
        public void AddCirclesNotTouchingOthersCirclesOffset(List<Circle> circles, double offset)
        {
            double maxRadius = 0.0f;
            foreach (var circle in circles)
            {
                if(maxRadius < circle.Radius)
                {
                    maxRadius = circle.Radius;
                }
            }
            Size = maxRadius;
            // The first circle has nothing to touch yet, so it skips the test.
            AddCircle(circles[0]);
            for (int ind = 1; ind < circles.Count; ind++)
            {
                AddCircleNotTouchingOthersCircles(circles[ind], maxRadius, offset);
            }
        }
        /// <summary>
        /// Returns true and stores the circle when no stored circle overlaps it; otherwise returns
        /// false without storing. Two circles can only touch when their centers are within the sum
        /// of their radii, at most 2 * maxRadius, so gaps counts the cells needed to cover that
        /// distance plus one for the position inside the home cell. Example: Size 5 and maxRadius 5
        /// give (int)(10 / 5) = 2 and gaps 3, so a 7 by 7 block of cells is checked.
        /// </summary>
        public bool AddCircleNotTouchingOthersCircles(Circle circle, double maxRadius, double offset)
        {
            int boxX = (int)Math.Floor(circle.Center.X / Size);
            int boxY = (int)Math.Floor(circle.Center.Y / Size);

            int gaps = Math.Max(1, (int)((2 * maxRadius) / Size)) + 1;

            bool circleTouching = false;

            for (int gridX = -gaps + boxX; gridX <= gaps + boxX; gridX++)
            {
                for (int gridY = -gaps + boxY; gridY <= gaps + boxY; gridY++)
                {
                    Tuple<int, int> boxId = new Tuple<int, int>(gridX, gridY);
                    if (dict1.ContainsKey(boxId))
                    {
                        foreach (var circle2 in dict1[boxId])
                        {
                            // Subtracting offset lets circles overlap by up to offset when it is
                            // positive and demands a clear gap when it is negative. For example,
                            // radii 2 and 3 with offset 0.5 reject any center distance of 4.5 or
                            // less. Equality counts as touching.
                            if (circle2.Center.DistanceTo(circle.Center) <= (circle.Radius + circle2.Radius) - offset)
                            {
                                circleTouching = true;
                                // This break only leaves the foreach; the rest of that column of
                                // cells is still looked up, but the flag stays set and the check
                                // after the Y loop ends the X loop.
                                break;
                            }
                        }
                    }
                }
                if(circleTouching)
                {
                    break;
                }
            }
            if (!circleTouching)
            {
                AddCircle(circle);
            }
            return !circleTouching;
        }

        /// <summary>
        /// Returns every circle in the square of cells around the center of circle, with no
        /// distance check, so callers get candidates that still need filtering; the radius of
        /// circle itself is not used. With Size 4 and radius 10, gaps is (int)2.5 + 1 = 3, a 7 by 7
        /// block.
        /// </summary>
        public List<Circle> GetClosestPoints(Circle circle, double radius)
        {
            List<Circle> lst_point3d = new List<Circle>();
            int boxX = (int)Math.Floor(circle.Center.X / Size);
            int boxY = (int)Math.Floor(circle.Center.Y / Size);

            int gaps = Math.Max(1, (int)(radius / Size)) + 1;
            for (int gridX = -gaps + boxX; gridX <= gaps + boxX; gridX++)
            {
                for (int gridY = -gaps + boxY; gridY <= gaps + boxY; gridY++)
                {
                    Tuple<int, int> boxId = new Tuple<int, int>(gridX, gridY);

                    if (dict1.ContainsKey(boxId))
                    {
                        lst_point3d.AddRange(dict1[boxId]);
                    }
                }
            }
            return lst_point3d;
        }
    }
}
