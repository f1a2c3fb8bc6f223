using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;

namespace ELDEREX
{
    /// <summary>
    /// this structure is used to detect if a point
    /// is near another one, and in return can
    /// give access to all points in the neighbour.
    /// This structure is much more efficient than GH Tree
    /// when multiple point-search is involve.
    /// </summary>
    public class CloudBoxPoints2D
    {
        /// <summary>
        /// bounding box used, defined around all points
        /// that need to be placed in the structure
        /// </summary>
        BoundingBox bb;

        /// <summary>
        /// corner in lower left of the bounding box
        /// </summary>
        Point3d corner;

        /// <summary>
        /// distance of the cell
        /// </summary>
        readonly double size;

        /// <summary>
        /// squared list use to store all points
        /// </summary>
        readonly List<Point3d>[,] tab_tab_list_points;

        /// <summary>
        /// used squared for each dimension
        /// </summary>
        readonly int nx;
        readonly int ny;


        /// <summary>
        /// initialized a box contaning multiple lists
        /// </summary>
        /// <param name="arg_bb">background bounding box used</param>
        /// <param name="distance">size of each cell per side</param>
        public CloudBoxPoints2D(BoundingBox arg_bb, double distance)
        {
            bb = arg_bb;
            // The lower-left corner is taken from centre and half diagonal, so it equals the box
            // minimum.
            corner = bb.Center - (bb.Diagonal / 2);
            size = distance;
            // One extra cell per axis covers points exactly on the far edge, e.g. width 10 with
            // cell 3 gives 4 + 1 = 5 columns.
            nx = (int)Math.Ceiling(bb.Diagonal.X / distance) + 1;
            ny = (int)Math.Ceiling(bb.Diagonal.Y / distance) + 1;

            // init the 2d tab for index = i,j
            tab_tab_list_points = new List<Point3d>[nx, ny];
            for (int i = 0; i < nx; i++)
            {
                for(int j = 0; j < ny; j++)
                {
                    tab_tab_list_points[i, j] = new List<Point3d>();
                }
            }
        }

        /// <summary>
        /// tell me if the point has something near and at less than "distance"
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="distance"></param>
        /// <returns></returns>
        public bool IsClosest(Point3d pt, double distance)
        {
            bool respond = false;

            IndexPair ij = GetIJ(pt);

            double dist = distance * distance;
            // The ring grows with the distance, so every cell that may hold a point within the
            // distance is searched.
            int check = (int)Math.Floor(distance / size) + 1;
            int i_li = Math.Max(0, Math.Min(ij.I - check, nx - 1));
            int i_ls = Math.Max(0, Math.Min(ij.I + check, nx - 1));

            int j_li = Math.Max(0, Math.Min(ij.J - check, ny - 1));
            int j_ls = Math.Max(0, Math.Min(ij.J + check, ny - 1));

            for (int i = i_li; i <= i_ls; i++)
            {
                for (int j = j_li; j <= j_ls; j++)
                {
                    // if contain then loop
                    foreach (var ii in tab_tab_list_points[i, j])
                    {
                        // Here a point at exactly the distance counts as near.
                        if (pt.DistanceToSquared(ii) <= dist)
                        {
                            respond = true;
                            break;
                        }
                    }
                    if (respond)
                    {
                        break;
                    }
                }
                if (respond)
                {
                    break;
                }
            }

            return respond;
        }

        /// <summary>
        /// return a list of point near pt at first neightboor
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="distance">distance to </param>
        /// <returns></returns>
        public List<Point3d> GetClosest(Point3d pt, double distance)
        {
            List<Point3d> lst_res = new List<Point3d>();

            IndexPair ij = GetIJ(pt);

            // As in IsClosest, the ring grows with the distance, and every point in the searched
            // cells is returned unfiltered by distance.
            int check = (int)Math.Floor(distance / size) + 1;
            int i_li = Math.Max(0, Math.Min(ij.I - check, nx - 1));
            int i_ls = Math.Max(0, Math.Min(ij.I + check, nx - 1));

            int j_li = Math.Max(0, Math.Min(ij.J - check, ny - 1));
            int j_ls = Math.Max(0, Math.Min(ij.J + check, ny - 1));

            for (int i = i_li; i <= i_ls; i++)
            {
                for (int j = j_li; j <= j_ls; j++)
                {
                    // if contain then loop
                    lst_res.AddRange(tab_tab_list_points[i, j]);
                }
            }

            return lst_res;
        }

        /// <summary>
        /// Add one point in the structure 
        /// must be invoked afterwards to keep track of the points
        /// inserted in the box
        /// </summary>
        /// <param name="pt"></param>
        public void AddPoint(Point3d pt)
        {
            IndexPair ij = GetIJ(pt);
            tab_tab_list_points[ij.I, ij.J].Add(pt);
        }
        /// <summary>
        /// Adds each point in order; a point outside the box is clamped into a border cell.
        /// </summary>
        public void AddPoints(IEnumerable<Point3d> pts)
        {
            foreach (Point3d i in pts)
            {
                AddPoint(i);
            }
        }

        public IndexPair GetIJ(Point3d pt)
        {
            // Ceiling puts a point lying exactly on a cell border in the lower cell, e.g. x offset
            // 6 with size 3 gives index 2.
            int coor_x = (int)Math.Ceiling((pt.X - corner.X) / size);
            int coor_y = (int)Math.Ceiling((pt.Y - corner.Y) / size);

            // Clamping keeps points outside the box inside the grid instead of throwing an index
            // error.
            coor_x = Math.Max(0, Math.Min(coor_x, nx - 1));
            coor_y = Math.Max(0, Math.Min(coor_y, ny - 1));

            return new IndexPair(coor_x, coor_y);
        }

    }
}
