/*
 * Indexes a point list in a uniform 3D grid so that nearby points can be looked up without
 * scanning the whole list. Both constructors size the cells from the cloud's bounding box and then
 * bucket every point by its cell. The stored values are the points' positions in the constructor's
 * list. GetClosestIndexes gathers the buckets of a block of cells around a query point. It returns
 * candidates, not points filtered by distance.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;


namespace ELDEREX
{
    public class CloudIndex3d
    {
        /// <summary>
        /// Edge length of a grid cell, set once to one thirtieth of the bounding-box diagonal, so a
        /// cloud with a diagonal of 30 gets cells of size 1.
        /// </summary>
        private double Size;
        /// <summary>
        /// Maps integer cell coordinates to the list positions of the points falling in that cell;
        /// only occupied cells have an entry.
        /// </summary>
        private Dictionary<Tuple<int, int, int>, List<int>> dict1;
        private BoundingBox boundingBox;

        public CloudIndex3d(List<Point3d> arg_lst_points)
        {
            BoundingBox bbox = new BoundingBox(arg_lst_points);
            // A zero diagonal means every point coincides, which would make Size zero and the cell
            // divisions undefined, so this is rejected.
            if (bbox.Diagonal.Length == 0)
            {
                throw new Exception("PointCloud3D(List<Point3d> arg_lst_points) : The cloud of points has a 0 surface center= " + bbox.Center.ToString());
            }
            Size = bbox.Diagonal.Length / 30;
            dict1 = new Dictionary<Tuple<int, int, int>, List<int>>();
            AddPoints(arg_lst_points);
        }

        public CloudIndex3d(List<Point3f> arg_lst_points3f)
        {
            List<Point3d> arg_lst_points = new List<Point3d>();
            // Point3f values are widened to Point3d so both constructors share the same bucketing
            // path.
            foreach (Point3f pt3f in arg_lst_points3f)
            {
                arg_lst_points.Add(pt3f);
            }

            BoundingBox bbox = new BoundingBox(arg_lst_points);
            if (bbox.Diagonal.Length == 0)
            {
                throw new Exception("PointCloud3D(List<Point3d> arg_lst_points) : The cloud of points has a 0 surface center= " + bbox.Center.ToString());
            }
            Size = bbox.Diagonal.Length / 30;
            dict1 = new Dictionary<Tuple<int, int, int>, List<int>>();
            AddPoints(arg_lst_points);
        }


        private void AddPoints(List<Point3d> lst_points)
        {
            // The running counter makes each stored index equal to the point's position in the
            // input list, duplicates included.
            int index = 0;
            foreach (Point3d pt in lst_points)
            {
                AddPoint(pt, index);
                index++;
            }
        }
        private void AddPoint(Point3d pt, int index)
        {
            boundingBox.Union(pt);

            // Math.Floor rather than a cast keeps negative coordinates in the correct cell: -0.5
            // with Size 1 goes to cell -1, not 0.
            int x = (int)Math.Floor(pt.X / Size);
            int y = (int)Math.Floor(pt.Y / Size);
            int z = (int)Math.Floor(pt.Z / Size);
            Tuple<int, int, int> tpl = new Tuple<int, int, int>(x, y, z);

            // The first point in a cell creates its bucket; later points in that cell are appended
            // to it.
            if (dict1.ContainsKey(tpl))
            {
                dict1[tpl].Add(index);
                return;
            }
            dict1[tpl] = new List<int>();
            dict1[tpl].Add(index);
        }

        public List<int> GetClosestIndexes(Point3d pt, double radius)
        {
            List<int> idxList = new List<int>();
            int xs = (int)Math.Floor(pt.X / Size);
            int ys = (int)Math.Floor(pt.Y / Size);
            int zs = (int)Math.Floor(pt.Z / Size);
            // The search reaches at least two cells each way, one more than the radius covers, so
            // points near cell edges are not missed. With Size 1 and radius 3.5, rng is 4 and 9
            // cells are scanned per axis.
            int rng = Math.Max(1, (int)(radius / Size)) + 1;
            for (int x = -rng + xs; x <= rng + xs; x++)
            {
                for (int y = -rng + ys; y <= rng + ys; y++)
                {
                    for (int z = -rng + zs; z <= rng + zs; z++)
                    {
                        Tuple<int, int, int> tpl = new Tuple<int, int, int>(x, y, z);
                        if (dict1.ContainsKey(tpl))
                        {
                            // Whole buckets are added, so the result may include points beyond
                            // radius and the caller must filter by distance.
                            idxList.AddRange(dict1[tpl]);
                        }
                    }
                }
            }
            return idxList;
        }
    }
}
