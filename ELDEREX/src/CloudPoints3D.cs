/*
 * Stores points in a 3D grid keyed by the floored X, Y and Z divided by Size, and returns the
 * points in a cube of cells around a query point. The constructors that take point lists choose
 * Size from the bounding box and then add the points. The size-only constructor leaves filling to
 * AddPoint and AddPoints.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace ELDEREX
{
    // make a class for storing a cloud of points
    public class CloudPoints3D
    {

        /// <summary>
        /// Cell key (X, Y, Z indexes) to the points in that cell; a key appears only after a point
        /// lands in it.
        /// </summary>
        private Dictionary<Tuple<int, int,int>, List<Point3d>> dict1;

        private BoundingBox boundingBox;

        private double Size;

        public CloudPoints3D(double arg_size)
        {
            Size = arg_size;
            dict1 = new Dictionary<Tuple<int, int,int>, List<Point3d>>();
            boundingBox = BoundingBox.Empty;
        }

        /// <summary>
        /// Size is a thirtieth of the bounding-box diagonal; a diagonal of 0, where every point
        /// coincides, would give Size 0, so it throws.
        /// </summary>
        public CloudPoints3D(List<Point3d> arg_lst_points)
        {
            BoundingBox bb = new BoundingBox(arg_lst_points);
            if (bb.Diagonal.Length == 0)
                throw new Exception("PointCloud3D(List<Point3d> arg_lst_points) : The cloud of points has a 0 surface center= " + bb.Center.ToString());
            Size = bb.Diagonal.Length / 30.0f;
            dict1 = new Dictionary<Tuple<int, int, int>, List<Point3d>>();
            AddPoints(arg_lst_points);
        }

        /// <summary>
        /// Each Point3f converts implicitly to Point3d, then the same sizing as the Point3d
        /// constructor applies, including its exception text.
        /// </summary>
        public CloudPoints3D(List<Point3f> arg_lst_points3f)
        {
            List<Point3d> arg_lst_points = new List<Point3d>();
            foreach (var point3fs in arg_lst_points3f)
            {
                arg_lst_points.Add(point3fs);
            }
            BoundingBox bb = new BoundingBox(arg_lst_points);
            if (bb.Diagonal.Length == 0)
                throw new Exception("PointCloud3D(List<Point3d> arg_lst_points) : The cloud of points has a 0 surface center= " + bb.Center.ToString());
            Size = bb.Diagonal.Length / 30.0f;
            dict1 = new Dictionary<Tuple<int, int, int>, List<Point3d>>();
            AddPoints(arg_lst_points);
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
            // Floor keeps negative coordinates in the lower cell: with Size 1, Z = -0.2 gives
            // index -1, not 0.
            int boxX = (int)Math.Floor(pt.X / Size);
            int boxY = (int)Math.Floor(pt.Y / Size);
            int boxZ = (int)Math.Floor(pt.Z / Size);
            Tuple<int, int,int> boxId = new Tuple<int, int,int>(boxX, boxY, boxZ);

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
        /// Collects every point in the cube of cells without checking distance. With Size 3 and
        /// radius 7, gaps is (int)2.33 + 1 = 3, so 7 * 7 * 7 = 343 cells are looked up.
        /// </summary>
        public List<Point3d> GetClosestPoints(Point3d pt, double radius)
        {
            List<Point3d> lst_point3d = new List<Point3d>();

            int boxX = (int)Math.Floor(pt.X / Size);
            int boxY = (int)Math.Floor(pt.Y / Size);
            int boxZ = (int)Math.Floor(pt.Z / Size);

            int gaps = Math.Max(1, (int)(radius / Size)) + 1;
            for (int gridX = -gaps + boxX; gridX <= gaps + boxX; gridX++)
            {
                for (int gridY = -gaps + boxY; gridY <= gaps + boxY; gridY++)
                {
                    for (int gridZ = -gaps + boxZ; gridZ <= gaps + boxZ; gridZ++)
                    {
                        Tuple<int, int, int> boxId = new Tuple<int, int, int>(gridX, gridY, gridZ);

                        if (dict1.ContainsKey(boxId))
                        {
                            lst_point3d.AddRange(dict1[boxId]);
                        }
                    }
                }
            }
            return lst_point3d;
        }
    }
}
