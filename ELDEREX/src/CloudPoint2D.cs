/*
 * Stores points in a 2D grid keyed by the floored X and Y divided by Size, ignoring Z, and answers
 * nearest-point and neighbourhood queries from it. ClosestPoint widens a square ring of cells one
 * step at a time through GetPointsOnBorder until a ring holds points. GetClosestPoints returns
 * every point in a block of cells around the query. Every method computes keys with the same Size,
 * which is fixed at construction.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace ELDEREX
{
    // make a class for storing a cloud of points
    public class CloudPoint2D
    {

        /// <summary>
        /// Cell key (X index, Y index) to the points in that cell; Z plays no part in the key.
        /// </summary>
        private Dictionary<Tuple<int, int>, List<Point3d>> dict1;

        private BoundingBox boundingBox;

        private double Size;

        public CloudPoint2D(double arg_size)
        {
            Size = arg_size;
            dict1 = new Dictionary<Tuple<int, int>, List<Point3d>>();
            boundingBox = BoundingBox.Empty;
        }

        /// <summary>
        /// Size is a thirtieth of the bounding-box diagonal, so the box spans about 30 cells along
        /// its diagonal: points spread 30 by 40 give a diagonal of 50 and cells about 1.67 wide.
        /// When every point coincides, the diagonal is 0, which would make Size 0, so it throws
        /// instead.
        /// </summary>
        public CloudPoint2D(List<Point3d> arg_lst_points)
        {
            BoundingBox bb = new BoundingBox(arg_lst_points);
            if (bb.Diagonal.Length == 0)
                throw new Exception("PointCloud2D(List<Point3d> arg_lst_points) : The cloud of points has a 0 surface center= " + bb.Center.ToString());
            Size = bb.Diagonal.Length / 30.0f;
            dict1 = new Dictionary<Tuple<int, int>, List<Point3d>>();
            AddPoints(arg_lst_points);
        }

        /// <summary>
        /// Searches ring 0 (the point's own cell), then ring 1, and so on up to 999, and returns
        /// the nearest point from the first ring that holds any. If none of those rings holds a
        /// point, the result stays Point3d.Unset. Squared distances are compared because they rank
        /// the same as distances without a square root.
        /// </summary>
        public Point3d ClosestPoint(Point3d pt)
        {
            if (pt == Point3d.Unset)
            {
                throw new Exception("PointCloud2D.ClosestPoint(Point3d pt) : point pt is Unset");
            }
            Point3d ptTemp = Point3d.Unset;
            for (int i = 0; i < 1000; i++)
            {
                var ptsInSquare = GetPointsOnBorder(pt, i);
                
                if (ptsInSquare.Count > 0)
                {
                    double minimalDistance = double.MaxValue;
                    foreach (var ptT in ptsInSquare)
                    {
                        var ptDist = ptT.DistanceToSquared(pt);
                        if (ptDist < minimalDistance)
                        {
                            minimalDistance = ptDist;
                            ptTemp = ptT;
                        }
                    }
                }

                // A point found in this ring ends the search; otherwise the next wider ring is
                // tried.
                if (ptTemp != Point3d.Unset)
                    break;
            }
            return ptTemp;
        }

        public void AddPoints(List<Point3d> lst_points)
        {
            foreach (Point3d pt in lst_points)
            {
                AddPoint(pt);
            }
        }

        public void AddPoint(Point3d pt)
        {

            boundingBox.Union(pt);
            int boxX = (int)Math.Floor(pt.X / Size);
            int boxY = (int)Math.Floor(pt.Y / Size);
            Tuple<int, int> boxId = new Tuple<int, int>(boxX, boxY);

            if (dict1.ContainsKey(boxId))
            {
                dict1[boxId].Add(pt);
            }
            else
            {
                dict1[boxId] = new List<Point3d>();
                dict1[boxId].Add(pt);
            }
        }

        /// <summary>
        /// Returns points only from cells on the border of the square of half-width gap around pt's
        /// cell. Ring gap has 8 * gap cells, and gap 0 reduces to the home cell because both edge
        /// tests hold for it.
        /// </summary>
        public List<Point3d> GetPointsOnBorder(Point3d pt, int gap)
        {
            List<Point3d> lst_point3d = new List<Point3d>();

            int boxX = (int)Math.Floor(pt.X / Size);
            int boxY = (int)Math.Floor(pt.Y / Size);

            for (int gridX = -gap + boxX; gridX <= gap + boxX; gridX++)
            {
                for (int gridY = -gap + boxY; gridY <= gap + boxY; gridY++)
                {
                    bool isgridXinEdge = gridX == -gap + boxX || gridX == gap + boxX;
                    bool isgridYInEdge = gridY == -gap + boxY || gridY == gap + boxY;
                    if (isgridXinEdge || isgridYInEdge)
                    {
                        Tuple<int, int> boxId = new Tuple<int, int>(gridX, gridY);

                        if (dict1.ContainsKey(boxId))
                        {
                            lst_point3d.AddRange(dict1[boxId]);
                        }
                    }
                }
            }
            return lst_point3d;
        }

        /// <summary>
        /// Returns all points in the block without a distance check. With Size 2 and radius 5, gaps
        /// is (int)2.5 + 1 = 3, so a 7 by 7 block is collected.
        /// </summary>
        public List<Point3d> GetClosestPoints(Point3d pt, double radius)
        {
            List<Point3d> lst_point3d = new List<Point3d>();

            int boxX = (int)Math.Floor(pt.X / Size);
            int boxY = (int)Math.Floor(pt.Y / Size);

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
